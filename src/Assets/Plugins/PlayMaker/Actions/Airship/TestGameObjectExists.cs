/*
 * On entry sends onNull or onExists depending on whether the object is set. If
 * watchForObjectDestroyed is on and the object existed, it stays active and sends onNull once when
 * the object later compares as null. Otherwise it finishes right away.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on whether specified game object is destroyed.")]
	public class TestGameObjectExists : FsmStateAction
	{
		[Tooltip("Reference to the GameObject to test.")]
		public GameObject gameObjectToTest;
	
		[Tooltip("Event to send if object exists.")]
		public FsmEvent onExists;
		
		[Tooltip("Event to send if object is null.")]
		public FsmEvent onNull;

        public FsmBool watchForObjectDestroyed;
		
		private bool m_hasFiredDestroyedEvent;
		
		public override void Reset()
		{
			this.gameObjectToTest = null;
			this.onExists = null;
            this.onNull = null;
		}
		
		public override void OnEnter()
		{
			bool isNull = this.gameObjectToTest == null;
			
			// The flag starts true for a missing object, so OnUpdate never sends onNull a second
			// time.
			this.m_hasFiredDestroyedEvent = isNull;
			Fsm.Event(isNull ? this.onNull : this.onExists);
			
			if (isNull || !watchForObjectDestroyed.Value) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// Unity overloads == so that a destroyed GameObject compares equal to null; this is
			// how destruction is detected.
			if (watchForObjectDestroyed.Value && !m_hasFiredDestroyedEvent && this.gameObjectToTest == null) {
				this.m_hasFiredDestroyedEvent = true;
				Fsm.Event(onNull);
				Finish();
			}
		}
	}
}
