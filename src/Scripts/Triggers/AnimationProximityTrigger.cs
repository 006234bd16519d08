/*
 * In play and edit mode, sets a bool Animator parameter when a qualifying player or monster
 * collider enters the trigger, and can set it back when one leaves. It keeps a list of colliders
 * inside the trigger so the value can also be set back when the last one is destroyed without an
 * exit event. Awake adds a sphere trigger if the object has no collider.
 */
using BC;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
	[ExecuteInEditMode()]
	public class AnimationProximityTrigger : MonoBehaviour 
	{
		[Tooltip("The animation whose state is to be modified. This component should be on empty GameObject child of animation owning object.")]
		public Animator m_animatorToSet;
		[Tooltip("Bool animation parameter to set.")]
		public string m_animParameterName;
		[Tooltip("Bool state to set on entering trigger.")]
		public bool m_parameterToSetOnEnter = false;
		[Tooltip("If true, will set parameter bool state back on exit.")]
		public bool m_setParameterBackOnExit = false;
		[Tooltip("Check to set OnEnter bool state for objects already in volume.")]
		public bool m_setOnEnterOnTriggerStay = false;
		[SerializeField]
		private EValidTriggerObjects triggerObjectTypes = EValidTriggerObjects.BOTH;

		// Components
		private Collider triggerCollider {get; set;}
		
		// Private Member Variables
		private bool currentAnimState { get; set; }
		private List<Collider> m_collidersInTrigger = new List<Collider>();
		
		private void Awake() {
			triggerCollider = gameObject.GetComponent<Collider>();
			if (triggerCollider == null) {
				triggerCollider = gameObject.AddComponent<SphereCollider>();
				triggerCollider.isTrigger = true;
			}
		}

		private void Start()
		{
			if (m_animatorToSet != null && !m_animParameterName.Blank())
			{
				currentAnimState = m_animatorToSet.GetBool(m_animParameterName);
			}
		}

		/// <summary>
		/// Each qualifying entry adds the collider once and writes the enter value, even if it is
		/// already set.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			if (m_animatorToSet != null && !m_animParameterName.Blank() && isValidObj(other)) 
			{
				if (!m_collidersInTrigger.Contains(other))
				{
					m_collidersInTrigger.Add(other);
				}

				m_animatorToSet.SetBool(m_animParameterName, m_parameterToSetOnEnter);
				currentAnimState = m_parameterToSetOnEnter;
			}
		}
	
		/// <summary>
		/// The exit value is written on any qualifying exit, even while others remain inside.
		/// OnTriggerStay from those others then writes the enter value again.
		/// </summary>
		private void OnTriggerExit(Collider other)
		{
			if (m_animatorToSet != null && m_setParameterBackOnExit && !m_animParameterName.Blank() && isValidObj(other)) 
			{
				if (m_collidersInTrigger.Contains(other))
				{
					m_collidersInTrigger.Remove(other);
				}

				m_animatorToSet.SetBool(m_animParameterName, !m_parameterToSetOnEnter);
				currentAnimState = !m_parameterToSetOnEnter;
			}
		}

		/// <summary>
		/// This restores the enter value whenever a qualifying collider is inside and the stored
		/// state differs, for example an object that was already in the volume at start.
		/// </summary>
		private void OnTriggerStay(Collider other)
		{
			if (m_animatorToSet != null && !m_animParameterName.Blank() && isValidObj(other) && currentAnimState != m_parameterToSetOnEnter) 
			{
				if (!m_collidersInTrigger.Contains(other))
				{
					m_collidersInTrigger.Add(other);
				}

				m_animatorToSet.SetBool(m_animParameterName, m_parameterToSetOnEnter);
				currentAnimState = m_parameterToSetOnEnter;
			}
		}

		private void Update()
		{
			// Remove destroyed colliders
			for (int i = 0; i < m_collidersInTrigger.Count; i++)
			{
				// A destroyed collider is overwritten by the last entry and the last slot is
				// removed, so list order is not kept.
				if (m_collidersInTrigger[i] == null)
				{
					int index = m_collidersInTrigger.Count - 1;
					m_collidersInTrigger[i] = m_collidersInTrigger[index];
					m_collidersInTrigger.RemoveAt(index);
				}
			}

			// Handle the case where the last object leaving the space is removed without trigger events
			if (m_animatorToSet != null && m_setParameterBackOnExit && currentAnimState == m_parameterToSetOnEnter && m_collidersInTrigger.Count <= 0 && !m_animParameterName.Blank())
			{
				m_animatorToSet.SetBool(m_animParameterName, !m_parameterToSetOnEnter);
				currentAnimState = !m_parameterToSetOnEnter;
			}
		}
		
		/// <summary>
		/// A collider qualifies when its own GameObject has DungeonPlayer and the PLAYER bit is
		/// set, or has DungeonAI and the MONSTERS bit is set. Parent objects are not checked.
		/// </summary>
		private bool isValidObj(Collider other) {
			DungeonPlayer player = other.gameObject.GetComponent<DungeonPlayer>();
			DungeonAI ai = other.gameObject.GetComponent<DungeonAI>();
			
			if ((triggerObjectTypes & EValidTriggerObjects.PLAYER) != 0 && player != null) {
				return true;
			}
			if ((triggerObjectTypes & EValidTriggerObjects.MONSTERS) != 0 && ai != null) {
				return true;
			}
			
			return false;
		}
	}
}
