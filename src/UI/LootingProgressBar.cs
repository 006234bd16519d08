/*
 * Singleton world-space bar that shows progress while an object is harvested. StartHarvesting
 * moves the parent to the object, uses the harvest time as the maximum and shows the bar. Update
 * adds frame time to the value and copies the camera's rotation, then flags isHarvested when the
 * time is reached. StopHarvesting resets the bar and hides it one second later, unless harvesting
 * has started again by then.
 */
using UnityEngine;
using System.Collections;
using BC;

namespace BC
{
	public class LootingProgressBar: ProgressBar
	{
		#region Properties
		public static LootingProgressBar Instance { get; private set; }
		private GameObject assignedObj { get; set; }
		private Transform parentTransform { get; set; }
		private Animator animator { get; set; }
		private float harvestTime { get; set; }
		private float timeHarvesting { get; set; }
		private bool isHarvesting { get; set; }
		public bool isHarvested { get; private set; }

		#endregion


		#region Functions

		#region GameObject Initialization/Destruction	========================================================================
		protected override void Awake()
		{
			base.Awake();
			parentTransform = cachedTransform.parent;

			// The first instance to wake is kept, and any later one destroys its own GameObject.
			if ( Instance == null )
			{
				Instance = this;
			}
			else
			{
				Debug.LogError( "Looting Progress Bar is a singleton. Remove instance: " + gameObject.name );
				GameObject.Destroy( gameObject );
			}

			animator = parentTransform.GetComponent<Animator>();
		}

		private void Start()
		{
			gameObject.SetActive( false );
		}
		#endregion


		#region Looting	========================================================================

		public void StartHarvesting( GameObject objToHarvest, float timeToHarvest )
		{
			if ( objToHarvest == null ) { return; }

			assignedObj = objToHarvest;
			isHarvesting = true;
			isHarvested = false;
			harvestTime = timeToHarvest;
			// Because max is the harvest time, value is measured in seconds.
			max = harvestTime;
			timeHarvesting = 0.0f;
			parentTransform.position = objToHarvest.transform.position;
			gameObject.SetActive( true );
			AkSoundEngine.PostEvent( "loot_start", gameObject );

			animator.SetTrigger( "Start" );
		}

		public void StopHarvesting()
		{
			animator.SetTrigger( "Stop" );
			value = 0.0f;
			isHarvesting = false;
			isHarvested = false;
			assignedObj = null;
			timeHarvesting = 0.0f;
			AkSoundEngine.PostEvent( "loot_stop", gameObject );
			StartCoroutine( stopHarvesting() );
		}

		IEnumerator stopHarvesting()
		{
			yield return new WaitForSeconds( 1.0f );

			// Checked after the wait so that a harvest restarted within the second stays visible.
			if ( !isHarvesting )
				gameObject.SetActive( false );
		}

		public bool IsHarvestingObject( GameObject obj )
		{
			// After StopHarvesting this is null, so only a null argument matches then.
			return assignedObj == obj;
		}

		private void Update()
		{
			// Progress pauses while there is no main camera.
			if ( isHarvesting && Camera.main != null)
			{
				timeHarvesting += Time.deltaTime;
				// Clamped at the maximum. With harvestTime 2, a total of 2.1 shows 2.
				value = Mathf.Min( timeHarvesting, harvestTime );
				cachedTransform.rotation = Camera.main.transform.rotation;

				// Finishing stops progress but leaves the bar visible until StopHarvesting is
				// called.
				if ( timeHarvesting >= harvestTime )
				{
					isHarvested = true;
					isHarvesting = false;
				}
			}
		}
		#endregion

		#endregion
	}
}
