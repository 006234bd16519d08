/*
 * Shakes the world map camera once, after a delay in scaled time counted from enabling, if this
 * object lies within m_minRadiusToPlay of the camera's ground point. Power is full inside
 * m_radiusMaxPower and falls linearly to zero at m_minRadiusToPlay. OnEnable clears the one-shot
 * flag, so each re-enable can shake again.
 */
using UnityEngine;

namespace BC
{
	public class WorldMapCameraShaker : MonoBehaviour
	{
		[SerializeField]
		protected float			m_minRadiusToPlay	= 450.0f;
		[SerializeField]
		protected float			m_radiusMaxPower	= 30.0f;
		[SerializeField]
		protected float			m_delay				= 0.5f;
		[SerializeField]
		protected float 		m_shakeTime			= 0.5f;
		[SerializeField]
		protected float 		m_shakePower		= 2.0f;
		[SerializeField]
		protected float 		m_shakeDecayRate	= 1.0f;

		private bool			m_played			= false;
		private float			m_enableTime		= 0.0f;

		void OnEnable()
		{
			m_enableTime = Time.time;
			m_played = false;
		}

		void Update()
		{
			if( m_played )
				return;

			if( Slomo.HasTimePassedScaled( m_enableTime, m_delay ) )
			{
				// Find distance between actor and camera
				if( WorldMap.current != null )
				{
					Vector3 objectPos	= transform.position;
					Vector3 cameraPos 	= WorldMap.current.camera.groundPosition;
					// Matching the camera height to the object's makes radius a horizontal
					// distance.
					cameraPos.y			= objectPos.y;
					var		radius		= Mathf.Abs( Vector3.Magnitude( cameraPos - objectPos ) );
					
					if( radius < m_minRadiusToPlay )
					{
						float f, p;
						if( radius < m_radiusMaxPower )
							f = 1.0f;
						else
							f = 1.0f - ( radius - m_radiusMaxPower ) / ( m_minRadiusToPlay - m_radiusMaxPower );
						p = m_shakePower * f;
						
						WorldMap.current.camera.Shake( m_shakeTime, p, m_shakeDecayRate );
					}
					
					// This is set even when the object is out of range, so the check runs only
					// once. While WorldMap.current is null it stays false and retries every frame.
					m_played = true;
				}
			}
		}
	}
}
