/*
 * Singleton loading overlay with a progress bar or spinner, optional status text, an elapsed
 * timer, and a background picked at random from the sprites in the loading asset bundle. Start
 * enumerates that bundle, makes a resource reference for each sprite, begins loading one, then
 * hides the screen. Each Show swaps in the background once it has loaded, releases the old one and
 * starts loading the next. While visible, it suppresses every input scheme each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : BehaviourSingleton<LoadingScreen>
{
	[SerializeField] protected Image m_loadingBG = null;

	private TextMeshProUGUI loadingText { get; set; }
	private TextMeshProUGUI timerText { get; set; }

	private SimpleTimer timer { get; set; }

	private GameObject progressBarParent { get; set; }
	private ProgressBar progressBar { get; set; }

	private GameObject spinner { get; set; }
	private Animator spinnerAnimator { get; set; }

	private BC.ResourceRef<Sprite> currentLoadingBG { get; set; }
	private BC.ResourceRef<Sprite> nextLoadingBG { get; set; }
	private List<BC.ResourceRef<Sprite>> loadingBGRefs { get; set; }

	/// <summary>
	/// Checks activeInHierarchy, so it is false when a parent is inactive, whereas IsShown checks
	/// only activeSelf.
	/// </summary>
	public static bool showing
	{
		get { return Exists && Instance.gameObject.activeInHierarchy; }
	}

	private void Awake()
	{
		RegisterSingletonInstance(this);

		loadingText = gameObject.FindChildByName("LoadingText", true).GetComponent<TextMeshProUGUI>();
		loadingText.text = string.Empty;

		timerText = gameObject.FindChildByName("TimerText", true).GetComponent<TextMeshProUGUI>();

		progressBarParent = gameObject.FindChildByName("Progress", true);
		progressBar = progressBarParent.GetComponentInChildren<ProgressBar>();

		spinner = gameObject.FindChildByName("Spinner", true);
		spinnerAnimator = spinner.GetComponent<Animator>();

		timer = new SimpleTimer();
	}

	private IEnumerator Start()
	{
		// The GlobalVars flag shows exactly one of the progress bar or the spinner.
		progressBarParent.SetActive(Singleton<BC.GlobalVars>.Instance.showLoadingBar);
		spinner.SetActive(!Singleton<BC.GlobalVars>.Instance.showLoadingBar);

		var dummy = LoadingScreen.Instance;
		if (timerText != null)
		{
			timerText.text = string.Empty;
		}

		currentLoadingBG = null;
		nextLoadingBG = null;

		AssetBundleEnumerateAssetsOperation operation = AssetBundleManager.GetAssetsInAssetBundleAsync("loading");
		while(operation.IsDone() == false)
			yield return null;

		List<string> screenFileNames = new List<string>(operation.assetNames);
		loadingBGRefs = new List<BC.ResourceRef<Sprite>>();

		foreach (var file in screenFileNames)
		{
		    var path = "loading" + "|" + file;

		    var resource = Singleton<BC.ResourceSystem>.Instance.Load<Sprite>(path);
		    loadingBGRefs.Add(resource);
		}

		StartLoadNextLoadingBG();
		// The screen starts hidden and appears only through Show.
		gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		DeregisterSingletonInstance(this);
	}
	
	private void StartLoadNextLoadingBG()
	{

		if (Singleton<BC.GlobalVars>.Instance.debugDontCycleLoadingScreens) return;
		

		if (nextLoadingBG == null && loadingBGRefs.Count > 0)
		{
			// Randomly pick one to display. This will probably cause repeats
			// but we needs moar riendskies.
			nextLoadingBG = currentLoadingBG;
			// Starts from the current background and picks again until the choice differs from it.
			// If there is only one sprite, that sprite is reused. The chosen reference gets an
			// extra reference count, which CheckForNextLoadingBG later releases when replacing it.
			while (nextLoadingBG == null || (nextLoadingBG == currentLoadingBG && loadingBGRefs.Count > 1))
			{
				nextLoadingBG = loadingBGRefs[UnityEngine.Random.Range(0, (int)loadingBGRefs.Count)];
			}
			nextLoadingBG.AddRef();
		}
	}

	// Once the BG is loaded lets swap it in.
	private void CheckForNextLoadingBG()
	{
		if (Singleton<BC.GlobalVars>.Instance.debugDontCycleLoadingScreens) return;

		// Just in case
		if (nextLoadingBG == null)
		{
			StartLoadNextLoadingBG();
		}
		// If the next background is still loading, the previous one stays on screen and the swap
		// is tried again on the next Show.
		if (nextLoadingBG != null && nextLoadingBG.isLoaded)
		{
			// Throw out the old BG
			if (currentLoadingBG != null)
			{
				currentLoadingBG.Release();
			}

			currentLoadingBG = nextLoadingBG;
			m_loadingBG.sprite = currentLoadingBG;

			// Setup next BG.
			nextLoadingBG = null;
			StartLoadNextLoadingBG();
		}
	}

	public void Show(bool show = true)
	{
		if (show)
		{
			if (!gameObject.activeInHierarchy)
			{
				CheckForNextLoadingBG();

				gameObject.SetActive(true);
				timer.Reset();

				Singleton<BC.InputSchemeManager>.Instance.SuppressAllSchemesExcept(BC.InputSchemeType.None);
				spinnerAnimator.SetBool("Show", true);
			}
		}
		else
		{
			if (gameObject.activeInHierarchy)
			{
				loadingText.text = string.Empty;
				gameObject.SetActive(false);
				progressBar.percent = 0f;
			}
		}
	}

	public void SetStatus(string debugMsg, float percent)
	{
		if (progressBar != null)
		{
			// Percent runs from 0 to 100, and the bar never moves backwards within one showing:
			// after 60, a later 45 still leaves 0.6. Show(false) resets it to 0.
			progressBar.percent = Mathf.Max(progressBar.percent, percent/100f);
		}

		if (loadingText != null)
		{
			if (Singleton<BC.GlobalVars>.Instance.showLoadDetails)
			{
				loadingText.text = debugMsg;
			}
			else
			{
				loadingText.text = string.Empty;
			}
		}
	}

	public void SetResourceLoadStatus(float percent)
	{
		string name = Singleton<BC.ResourceSystem>.Instance.loadingFromAssetBundle;
		string path = Singleton<BC.ResourceSystem>.Instance.loadingAsset;
		string msg;
		// Without an asset bundle name, the message holds only the asset path.
		if (name.Blank())
		{
			msg = "Resources -- " + path;
		}
		else
		{
			msg = "Resources -- " + name + " " + path;
		}
		SetStatus(msg, percent);
	}

	private void Update()
	{
		Singleton<BC.InputSchemeManager>.Instance.SuppressAllSchemesExcept(BC.InputSchemeType.None);
		
		if (timerText != null)
		{
			if (timer != null && Singleton<BC.GlobalVars>.Instance.showLoadingTime)
			{
				// For 125.7 elapsed seconds this shows 2:05.
				int seconds = (int)timer.elapsedSeconds % 60;
				int minutes = (int)timer.elapsedSeconds / 60;
				timerText.text = (minutes.ToString() + ":" + seconds.ToString("00"));
			}
			else
			{
				timerText.text = string.Empty;
			}
		}
	}

	public bool IsShown()
	{
		return gameObject.activeSelf;
	}
}
