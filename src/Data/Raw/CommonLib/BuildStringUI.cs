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

	private void Update()
	{
		bool flag = true;
		if (Singleton<BC.GlobalVars>.Instance.neverShowChangelistNumber)
		{
			flag = false;
		}
		else if (!Singleton<BC.GlobalVars>.Instance.alwaysShowChangelistNumber && Singleton<GameState>.Exists)
		{
			bool flag2 = Singleton<GameState>.Instance.currentGameMode == GameState.CurrentGameMode.MainMenu && UIBehaviourSingleton<MainMenu>.Exists && UIBehaviourSingleton<MainMenu>.Instance.gameObject.activeInHierarchy;
			bool flag3 = BehaviourSingleton<LoadingScreen>.Exists && LoadingScreen.showing;
			bool flag4 = BehaviourSingleton<ScreenFade>.Exists && BehaviourSingleton<ScreenFade>.Instance.alpha != 0f;
			flag = (flag2 && !flag4 && !MoviePlayer.isPlaying && !flag3);
		}
		if (flag != this.lastShown)
		{
			this.lastShown = flag;
			if (flag)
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
