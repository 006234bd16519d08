/*
 * Turns an object to face a target over lerpTime seconds. The object may be the world-map player,
 * the dungeon player or a chosen GameObject. OnEnter resolves the object and computes a start and
 * an end rotation. OnUpdate then interpolates between them each frame with Quaternion.Lerp. A
 * GameObject is rotated through its transform, and each player type through its own SetFacing. The
 * action finishes after snapping to the end rotation once the scaled time has passed.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Fades the screen out into a color.")]
	public class RotateToFace : FsmStateAction
	{
		public enum RotateTarget
		{
			WorldMapPlayer,
			DungeonPlayer,
			GameObject
		}
		
		/// <summary>
		/// Selects both which object is resolved in OnEnter and how UpdateRotation applies the
		/// result.
		/// </summary>
		public RotateTarget rotateTargetType;
		
		[Tooltip("Map Node to teleport to")]
		public GameObject gameObject;
		
		[RequiredField]
		[Tooltip("Map Node to teleport to")]
		public GameObject target;

		[Tooltip("Time to rotate over")]
		public float lerpTime;
		
		/// <summary>
		/// Time.time at entry, the base for the interpolation fraction and for the scaled-time end
		/// check.
		/// </summary>
		private float m_lerpTimeStart;
		private float m_targetZ = 0.0f;
		/// <summary>
		/// Start and end of the interpolation, both fixed in OnEnter and reused on every frame.
		/// </summary>
		private Quaternion m_startRotation;
		private Quaternion m_newRotation;

		public override void Reset()
		{
			rotateTargetType = RotateTarget.GameObject;
			gameObject = null;
			target = null;
			lerpTime = 0.5f;
			m_lerpTimeStart = 0.0f;
			m_targetZ = 0.0f;
		}
		
		public override void OnEnter()
		{
			if (rotateTargetType == RotateTarget.DungeonPlayer)
			{
				// For the player modes, the gameObject field is overwritten with the player's
				// object, or null when that player does not exist.
				gameObject = DungeonPlayer.Exists ? DungeonPlayer.Instance.gameObject : null;
			}
			else if (rotateTargetType == RotateTarget.WorldMapPlayer)
			{
				gameObject = WorldMapPlayer.Exists ? WorldMapPlayer.Instance.gameObject : null;
			}

			m_lerpTimeStart = Time.time;
			
			// This start rotation is replaced in every branch of the switch below.
			m_startRotation = gameObject.transform.rotation;
			// Zeroing the x and z quaternion components keeps only the y and w parts.
			m_startRotation.x = 0.0f;
			m_startRotation.z = 0.0f;
			switch (rotateTargetType) 
			{
				case (RotateTarget.GameObject):
				{
					m_startRotation = gameObject.transform.rotation;
					m_startRotation.x = 0.0f;
					m_startRotation.z = 0.0f;
					// Composes the turn from the current forward direction toward the target with
					// the current rotation, which gives an orientation whose forward points at the
					// target.
					m_newRotation = Quaternion.FromToRotation (
						gameObject.transform.forward, target.transform.position - gameObject.transform.position) * gameObject.transform.rotation;
					m_newRotation.x = 0.0f;
					m_newRotation.z = 0.0f;
					break;
				}
				case (RotateTarget.WorldMapPlayer):
				{
					m_startRotation = WorldMapPlayer.Instance.forwardRotation;
					m_newRotation = Quaternion.FromToRotation (
						gameObject.transform.forward, target.transform.position - gameObject.transform.position);
					// For the players only the resulting yaw is kept, turned by a further 180
					// degrees, and the start rotation comes from the player's forwardRotation
					// instead of the transform.
					m_newRotation = Quaternion.Euler(0.0f, m_newRotation.eulerAngles.y + 180.0f, 0.0f);
					break;
				}
				case (RotateTarget.DungeonPlayer):
				{
					m_startRotation = DungeonPlayer.Instance.forwardRotation;
					m_newRotation = Quaternion.FromToRotation (
						gameObject.transform.forward, target.transform.position - gameObject.transform.position);
					m_newRotation = Quaternion.Euler(0.0f, m_newRotation.eulerAngles.y + 180.0f, 0.0f);
					break;
				}
			}
		}

		/// <summary>
		/// delta 0 gives the start rotation and 1 gives the end rotation; 0.5 lies halfway between
		/// them.
		/// </summary>
		private void UpdateRotation(float delta)
		{
			if (rotateTargetType == RotateTarget.GameObject)
			{
				gameObject.transform.rotation = Quaternion.Lerp(m_startRotation, m_newRotation, delta);
			}
			else if (rotateTargetType == RotateTarget.WorldMapPlayer)
			{
				WorldMapPlayer.Instance.SetFacing(Quaternion.Lerp(m_startRotation, m_newRotation, delta));
			}
			else if (rotateTargetType == RotateTarget.DungeonPlayer)
			{
				DungeonPlayer.Instance.SetFacing(Quaternion.Lerp(m_startRotation, m_newRotation, delta));
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// With lerpTime 0.5 and 0.25 seconds elapsed, the fraction is 0.5.
			float delta = Mathf.Clamp (0.0f, (Time.time - m_lerpTimeStart) / lerpTime, 1.0f);
			
			UpdateRotation(delta);
			
			// Ends on Slomo's scaled-time check and applies the end rotation exactly before
			// finishing.
			if (Slomo.HasTimePassedScaled(m_lerpTimeStart, lerpTime))
			{
				UpdateRotation(1.0f);
				Finish();
			}
		}
	}
}
