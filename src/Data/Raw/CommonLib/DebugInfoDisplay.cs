/*
 * Debug overlay whose frame content depends on GlobalVars.debugInfoDisplayResourceMode, plus two
 * loading-status labels that other code sets.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugInfoDisplay : BehaviourSingleton<DebugInfoDisplay>
{
	private GameObject m_frame;

	private Text m_text;

	private TextMeshProUGUI m_backgroundLoadingStatusText;

	private TextMeshProUGUI m_combatLoadingStatusText;

	private string m_resourceTotalsDisplayText;

	private float m_timeUntilUpdateResourceTotals;

	private void Awake()
	{
		BehaviourSingleton<DebugInfoDisplay>.RegisterSingletonInstance(this);
	}

	private void Start()
	{
		this.m_frame = base.gameObject.FindChildByName("Frame", true);
		this.m_text = this.m_frame.FindChildByName("Text", true).GetComponent<Text>();
		this.m_text.text = string.Empty;
		this.m_frame.SetActive(false);
		this.m_backgroundLoadingStatusText = base.gameObject.FindChildByName("BackgroundLoadingStatusText", true).GetComponent<TextMeshProUGUI>();
		this.m_backgroundLoadingStatusText.text = string.Empty;
		this.m_combatLoadingStatusText = base.gameObject.FindChildByName("CombatLoadingStatusText", true).GetComponent<TextMeshProUGUI>();
		this.m_combatLoadingStatusText.text = string.Empty;
	}

	private void OnDestroy()
	{
		BehaviourSingleton<DebugInfoDisplay>.DeregisterSingletonInstance(this);
	}

	private void Update()
	{
		// Mode 0 hides the frame. Mode 1 shows the resource profiler log, mode 2 a notice about
		// asset bundles, and mode 3 the resource totals. Any other positive mode shows the frame
		// with its previous text.
		this.m_frame.SetActive(Singleton<BC.GlobalVars>.Instance.debugInfoDisplayResourceMode > 0);
		if (Singleton<BC.GlobalVars>.Instance.debugInfoDisplayResourceMode == 1)
		{
			this.m_text.text = Singleton<BC.SimpleResourceProfiler>.Instance.PeekLog();
		}
		else if (Singleton<BC.GlobalVars>.Instance.debugInfoDisplayResourceMode == 2)
		{
			this.m_text.text = this.GetResourceAssetBundlesText();
		}
		else if (Singleton<BC.GlobalVars>.Instance.debugInfoDisplayResourceMode == 3)
		{
			this.m_text.text = this.GetResourceTotalsDisplay();
		}
	}

	/// <summary>
	/// The label is assigned only when the text differs, so passing the same string every frame
	/// leaves it untouched.
	/// </summary>
	public void SetBackgroundLoadingStatusText(string txt)
	{
		if (this.m_backgroundLoadingStatusText.text != txt)
		{
			this.m_backgroundLoadingStatusText.text = txt;
		}
	}

	public void SetCombatLoadingStatusText(string txt)
	{
		if (this.m_combatLoadingStatusText.text != txt)
		{
			this.m_combatLoadingStatusText.text = txt;
		}
	}

	private string GetResourceAssetBundlesText()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("<color=yellow><b>*** ASSET BUNDLES ***</b></color>\n\n");
		stringBuilder.Append("<color=red>Only available in development builds.</color>\n");
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Divides by 1048576 (2^20) and shows two decimals, so 3145728 bytes gives "3.00M".
	/// </summary>
	private string ToMB(long bytes)
	{
		return string.Format("{0:0.00}M", (float)bytes / 1048576f);
	}

	/// <summary>
	/// Counts down in unscaled time, so it keeps running while the game is paused. The timer starts
	/// at zero, so the first call with a positive frame time gathers at once. After that a new
	/// sample is taken every 5 seconds, and the cached text is returned in between.
	/// </summary>
	private string GetResourceTotalsDisplay()
	{
		this.m_timeUntilUpdateResourceTotals -= Time.unscaledDeltaTime;
		if (this.m_timeUntilUpdateResourceTotals < 0f)
		{
			this.m_timeUntilUpdateResourceTotals = 5f;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("<color=yellow><b>*** RESOURCE TOTALS ***</b></color>\n\n");
			BC.SimpleResourceProfilerSample simpleResourceProfilerSample = new BC.SimpleResourceProfilerSample();
			simpleResourceProfilerSample.Gather();
			stringBuilder.Append("meshCount: " + simpleResourceProfilerSample.meshCount + "\n");
			stringBuilder.Append("meshMBytes: " + this.ToMB(simpleResourceProfilerSample.meshBytes) + "\n");
			stringBuilder.Append("texCount: " + simpleResourceProfilerSample.textureCount + "\n");
			stringBuilder.Append("texMBytes: " + this.ToMB(simpleResourceProfilerSample.textureBytes) + "\n");
			stringBuilder.Append("animCount: " + simpleResourceProfilerSample.animationCount + "\n");
			stringBuilder.Append("animMBytes: " + this.ToMB(simpleResourceProfilerSample.animationBytes) + "\n");
			stringBuilder.Append("GameObjects: " + simpleResourceProfilerSample.gameObjectCount + "\n");
			this.m_resourceTotalsDisplayText = stringBuilder.ToString();
		}
		return this.m_resourceTotalsDisplayText;
	}
}
