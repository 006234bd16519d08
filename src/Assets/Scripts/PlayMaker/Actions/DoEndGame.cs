/*
 * Runs the end-of-game sequence as a small state machine. OnEnter blacks out the screen, stops all
 * sound and starts loading the credits. OnUpdate then steps through waiting for the load, a
 * completion pause, the credits roll, the ending movie and the return to the main menu. Each step
 * waits on a condition and then moves to the next enum value by adding one. Every state change
 * stamps the unscaled time, and the timed waits measure from that moment.
 */
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Ends game, shows credits, and returns to main menu.")]
	public class DoEndGame : FsmStateAction
	{
		/// <summary>
		/// Declaration order is the order of the sequence: every transition is state + 1, so
		/// inserting or reordering members changes the flow.
		/// </summary>
		private enum EndGameState 
		{
			None,
			LoadingCredits,
			ShowingComplete,
			ShowingCredits,
			PlayingEndMovie,
			End,
		}
		
		/// <summary>
		/// Setting the state also records Time.unscaledTime, so each timed wait counts from when
		/// its state began and ignores the game's time scale.
		/// </summary>
		private DoEndGame.EndGameState state
		{
			get
			{
				return this.m_state;
			}
			set
			{
				this.m_state = value;
				this.m_lastStateTime = Time.unscaledTime;
			}
		}
		
		public override void OnEnter()
		{
			BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0f);
			
			if (BehaviourSingleton<DungeonCombatUI>.Exists)
			{
				BehaviourSingleton<DungeonCombatUI>.Instance.SetVisibility(true);
			}

			AkSoundEngine.PostEvent("stop_all", base.Fsm.GameObject);
			BattleChasersApplication.Instance.LoadCredits(true, false);
	
			this.state = (DoEndGame.EndGameState)(this.state + 1);
		}
		
		public override void OnUpdate()
		{
			// Input and airship UI suppression are re-applied every frame for the whole sequence,
			// not just once on enter.
			Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 3);
			Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
			switch (this.state)
			{
			case DoEndGame.EndGameState.LoadingCredits:
				// Waits until the credits report they have finished loading and at least one
				// unscaled second has passed in this state.
				if (!BattleChasersApplication.Instance.loadingCredits && Slomo.HasTimePassedUnscaled(this.m_lastStateTime, 1f))
				{
					if (BCDungeon.DungeonMaster.Instance.currentDungeon != null)
					{
						BCDungeon.DungeonMaster.Instance.dungeonIsComplete = true;
					}
					
					Singleton<GameState>.Instance.CompleteStory();
					Singleton<GameState>.Instance.Autosave(false);
					
					if (BehaviourSingleton<MoviePlayer>.Exists)
					{
						BehaviourSingleton<MoviePlayer>.Instance.Clear();
					}
					
					if (BehaviourSingleton<StoryPopupManager>.Exists)
					{
						BehaviourSingleton<StoryPopupManager>.Instance.ClearAndClose();
					}
					
					if (UIBehaviourSingleton<BigBookUI>.Exists)
					{
						UIBehaviourSingleton<BigBookUI>.Instance.CloseBook();
					}
					
					if (BehaviourSingleton<LorePopupManager>.Exists)
					{
						BehaviourSingleton<LorePopupManager>.Instance.Hide();
					}
					
					Credits.current.showBackground = true;
					Credits.current.playMusic = true;
					
					BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0f, 0f);
					
					this.state = (DoEndGame.EndGameState)(this.state + 1);
				}
				break;
			case DoEndGame.EndGameState.ShowingComplete:
				// With COMPLETE_SECONDS at 3, a state entered at 10.0 s starts the credits on the
				// first update at or after 13.0 s.
				if (Slomo.HasTimePassedUnscaled(this.m_lastStateTime, DoEndGame.COMPLETE_SECONDS))
				{
					Credits.current.StartCredits();
					this.state = (DoEndGame.EndGameState)(this.state + 1);
				}
				break;
			case DoEndGame.EndGameState.ShowingCredits:
				// The credits roll is treated as over once Credits.current becomes null.
				if (Credits.current == null)
				{
					BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0f, 0f);
					BehaviourSingleton<MoviePlayer>.Instance.PlayMovie("Video/MG12.mp4", false, "MG12", false, true, false);
					this.state = (DoEndGame.EndGameState)(this.state + 1);
				}
				break;
			case DoEndGame.EndGameState.PlayingEndMovie:
				if (!BehaviourSingleton<MoviePlayer>.Instance.IsPlaying())
				{
					BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(0f);
					
					if (BehaviourSingleton<DungeonCombatUI>.Exists)
					{
						BehaviourSingleton<DungeonCombatUI>.Instance.SetVisibility(false);
					}
					
					BattleChasersApplication.Instance.ReturnToMainMenu(false, true);
					this.state = (DoEndGame.EndGameState)(this.state + 1);
				}
				break;
			case DoEndGame.EndGameState.End:
				// Finish comes one update after ReturnToMainMenu, because End is set and handled
				// in separate frames.
				base.Finish();
				break;
			}
		}
		
		private const float COMPLETE_SECONDS = 3f;
		
		private DoEndGame.EndGameState m_state;
		
		private float m_lastStateTime;
	}
}
