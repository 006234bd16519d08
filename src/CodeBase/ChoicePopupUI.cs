/*
 * Runs a single popup of choices, built on ChoiceUIBase, that can close itself after a timeout and
 * hold other input off while shown. Show records whether to suppress input and how long to stay
 * up, measured in unscaled time so a paused game does not stop the timer. Update cancels the popup
 * once that time passes. It also reapplies input suppression every frame while the popup is shown
 * or waiting to show. ShowAndDebugPause also pauses the game, and the next chosen option resumes
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
	public class ChoicePopupUI : ChoiceUIBase<ChoicePopupUI>
	{
		private bool m_suppressInput = false;

		/// <summary>
		/// Seconds before an automatic Cancel. A value of -1 turns the timeout off.
		/// </summary>
		private float m_showDuration = 0f;
		private float m_startShowTime = 0f;

		protected bool m_debugPauseOnShown = false;

		#region UnityOverrides
		protected override void Awake()
		{
			base.Awake ();
			RegisterSingletonInstance ( this );
		}
		
		protected override void Start()
		{
			
			backOutEventName = "onBackOutOfChoicePopup";
			
			base.Start ();

			bool isSingletonInited = UIBehaviourSingleton<ChoicePopupUI>.Exists;
		
			// The popup starts hidden until Show is called.
			gameObject.SetActive (false);		
		}
		#endregion

		protected override void OnDestroy ()
		{
			DeregisterSingletonInstance (this);
			base.OnDestroy ();
		}

		public void ShowAndDebugPause()
		{
			Show ();

			m_debugPauseOnShown = true;
			Slomo.Instance.SetPaused (true);
		}
		
		public override void Show()
		{
			// A show that is already pending repeats with the stored settings. Otherwise the popup
			// suppresses input and has no timeout.
			if( m_showOnNextHidden )
			{
				// This means we are waiting to display and something set us to show while we were already hidden and started our animation
				// The text, buttons etc should have been filtered out already
				Show(m_suppressInput, m_showDuration);
			}
			else
			{
				Show (true, -1);
			}
		}

		public void Show( bool suppressInput, float showTime )
		{
			base.Show ();

			m_suppressInput = suppressInput;
			if(m_suppressInput)
				CheckSuppressInput();

			m_startShowTime = Time.unscaledTime;
			m_showDuration = showTime;
		}

		private void CheckSuppressInput()
		{
			if( m_suppressInput )
			{
				// Acts only while the popup is shown or about to be shown, and it is called every
				// frame from Update as well as from Show.
				if(m_state == ChoicePopupState.Shown || m_showOnNextHidden )
					InputSchemeManager.Instance.SuppressAllSchemesExcept( InputSchemeType.Default, RewiredConsts.Action.Back );
			}
		}


		protected override void OnChoiceOptionSelected (ChoiceOptionUI choice = null)
		{
			base.OnChoiceOptionSelected (choice);

			if(m_debugPauseOnShown)
			{
				m_debugPauseOnShown = false;
				Slomo.Instance.SetPaused(false);
			}
		}

		protected override void Update ()
		{

			base.Update ();

			if( m_state == ChoicePopupState.Shown && m_showDuration > -1f)
			{
				if( Slomo.HasTimePassedUnscaled(m_startShowTime, m_showDuration))
				{
					// Reset before Cancel so the timeout fires only once.
					m_showDuration = -1;
					Cancel();
				}
			}

			if(m_quitting)
				AirshipUIManager.Instance.SuppressUIInput(InputSchemeType.StandardMouseKeyboard);

			CheckSuppressInput ();

		}
	}
}
