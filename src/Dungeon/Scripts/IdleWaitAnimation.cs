/*
 * Fires an animator trigger at random intervals while the object is marked idle. Awake finds the
 * Animator and draws the first wait between the min and max. Update counts the wait down only
 * while an Animator exists, the component is active and isIdle is set; then it fires the trigger
 * and draws a new wait. Activate and Deactivate pause or resume the countdown without resetting
 * it.
 */
using UnityEngine;

namespace BC {
	public class IdleWaitAnimation : MonoBehaviour
	{
		#region Variables

		[SerializeField]
		private string					m_animTriggerToFire;
		[SerializeField]
		private float					m_minIdleWaitTimeSeconds;
		[SerializeField]
		private float					m_maxIdleWaitTimeSeconds;
		[HideInInspector]
		public bool						isIdle;



		private Animator				animator												{ get; set; }
		private float					waitTimerSeconds										{ get; set; }

		[SerializeField]
		private bool					m_isActive												= true;
		#endregion


		#region Unity Methods

		private void Awake()
		{
			// get animator
			animator					= gameObject.GetComponent< Animator >();
			
			// If min and max are both 0, the timer starts at 0 and Update never counts it down, so
			// the trigger never fires.
			waitTimerSeconds			= Random.Range(m_minIdleWaitTimeSeconds, m_maxIdleWaitTimeSeconds);
		}
		
		private void Update ()
		{
			if(animator == null || !m_isActive || !isIdle)
				return;
				
			// For example, a 3 to 5 second range gives 3 to 5 seconds of idle, active time between
			// triggers, with a new random wait drawn each time.
			if(waitTimerSeconds > 0.0f)
			{
				waitTimerSeconds -= Time.deltaTime;

				if(waitTimerSeconds <= 0.0f)
				{
					waitTimerSeconds = Random.Range(m_minIdleWaitTimeSeconds, m_maxIdleWaitTimeSeconds);
					animator.SetTrigger(m_animTriggerToFire);
				}
			}
		}

		#endregion
	
	
		#region Logic Methods
	
		public void Activate()
		{
			m_isActive = true;
		}
	
		public void Deactivate()
		{
			m_isActive = false;
		}

		#endregion
	}
}
