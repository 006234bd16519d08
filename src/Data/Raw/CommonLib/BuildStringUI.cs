/*
 * Shows the build string in the child "BuildStringText" only when the current game conditions call
 * for it.
 */
using TMPro;
using UnityEngine;

public class BuildStringUI : MonoBehaviour
{
	private bool lastShown
	{
		get;
		set;
	}

	private TextMeshProUGUI changelistText
	{
		get;
		set;
	}

	private void Awake()
	{
		this.lastShown = false;
	}

	private void Start()
	{
		this.changelistText = base.gameObject.FindChildByName("BuildStringText", true).GetComponent<TextMeshProUGUI>();
		this.changelistText.text = string.Empty;
		this.lastShown = false;
	}

	/// <summary>
	/// neverShowChangelistNumber wins over alwaysShowChangelistNumber. With the always flag set, or
	/// with no GameState, the string stays shown. Otherwise it is shown only while the main menu is
	/// active and no fade, movie or loading screen is showing.
	/// </summary>
	private void Update()
	{
		bool shouldShow = true;
		if (Singleton<BC.GlobalVars>.Instance.neverShowChangelistNumber)
		{
			shouldShow = false;
		}
		else if (!Singleton<BC.GlobalVars>.Instance.alwaysShowChangelistNumber && Singleton<GameState>.Exists)
		{
			bool mainMenuVisible = Singleton<GameState>.Instance.currentGameMode == GameState.CurrentGameMode.MainMenu && UIBehaviourSingleton<MainMenu>.Exists && UIBehaviourSingleton<MainMenu>.Instance.gameObject.activeInHierarchy;
			bool loadingScreenShowing = BehaviourSingleton<LoadingScreen>.Exists && LoadingScreen.showing;
			bool screenFadeVisible = BehaviourSingleton<ScreenFade>.Exists && BehaviourSingleton<ScreenFade>.Instance.alpha != 0f;
			shouldShow = (mainMenuVisible && !screenFadeVisible && !MoviePlayer.isPlaying && !loadingScreenShowing);
		}
		// The text is rewritten only when the decision changes; lastShown remembers the state now
		// on screen.
		if (shouldShow != this.lastShown)
		{
			this.lastShown = shouldShow;
			if (shouldShow)
			{
				this.changelistText.text = BattleChasersApplication.GetBuildString(true);
			}
			else
			{
				this.changelistText.text = string.Empty;
			}
		}
	}
}
