using System.IO;
using System.Text.RegularExpressions;
using BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The presentation services: the screen fade, scene loads with the scene patch (Config/ScenePatch), the MG01 test movie
// with its subtitles (StreamingAssets/Video/MG01), the German strings and the voice bank.
[Collection("engine")]
public class PresentationTests
{
	static float Seconds(string output, string line) =>
		float.Parse(Regex.Match(output, Regex.Escape(line) + @".* at ([\d.]+) s").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

	[Fact]
	public void FadeReachesFullBlackAfterItsTimeEndFadeClearsItAndAFlashGoesBack()
	{
		EngineLoop.Reset();
		EngineLoop.Init(Directory.CreateTempSubdirectory("bc-data").FullName);
		ScreenFade fade = ScreenFade.Instance;
		fade.FadeToBlack(1.0f);
		for (int frame = 0; frame < 15; frame++) EngineLoop.Frame();
		Assert.InRange(fade.alpha, 0.4f, 0.6f);
		for (int frame = 0; frame < 18; frame++) EngineLoop.Frame();
		Assert.Equal(1.0f, fade.alpha);
		Assert.Equal(1.0f, fade.GetComponent<Image>().color.a, 3);

		Tilde.Console.instance.RunCommand("end_fade");
		EngineLoop.Frame();
		Assert.Equal(0.0f, fade.GetComponent<Image>().color.a);

		// a white flash: up in 0.5 s, held 0.5 s, down in 0.5 s
		ScreenFlash flash = ScreenFlash.Instance;
		flash.Flash(0.5f, 0.5f, 0.5f);
		for (int frame = 0; frame < 25; frame++) EngineLoop.Frame();
		Assert.Equal(1.0f, flash.GetComponent<Image>().color.a, 3);
		for (int frame = 0; frame < 25; frame++) EngineLoop.Frame();
		Assert.Equal(0.0f, flash.alpha);
	}

	[Fact]
	public void LoadLevelAppliesTheScenePatchAndReloadLoadsTheSceneAgain()
	{
		string output = BootTests.RunPlayer("load_level patch_test\nreload\n");

		Assert.Contains("Loading patched room patch_test as global|MainMenu instead.", output);
		string after = output.Substring(output.IndexOf("> load_level"));
		Assert.Equal(2, Regex.Matches(after, @"\[SceneManager\] Loaded scene MainMenu \(Single\)").Count);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void MovieEndsAfterItsLengthWithItsSubtitlesInOrder()
	{
		string output = BootTests.RunPlayer("play_movie_test\n");

		float start = Seconds(output, "[AVProVideo] Opened");
		// English.txt of Video/MG01: the lines start at 0.5 s and 2.5 s; the movie lasts 5 s (MG01.mp4.duration)
		Assert.Equal(start + 0.5f, Seconds(output, "[Wwise] Posted event Movie_MG01_Line1_English"), 1);
		Assert.Equal(start + 2.5f, Seconds(output, "[Wwise] Posted event Movie_MG01_Line2_English"), 1);
		Assert.Equal(start + 5.0f, Seconds(output, "[AVProVideo] Finished"), 1);
		Assert.Equal(start + 5.0f, Seconds(output, "[Wwise] Posted event movie_end"), 1);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void GermanStringsOverrideFileAndVoiceBank()
	{
		string output = BootTests.RunPlayer("get_string ItemRecord/fish-eel/name\nset_language German\nget_string ItemRecord/fish-eel/name\n" +
			"get_string SaveFile/OneMinutePlayed\nget_string FighterRecord/bandit/name\nset_audio_language German\n");

		Assert.Contains("In English key 'ItemRecord/fish-eel/name' is 'Eel'", output);
		Assert.Contains("In German key 'ItemRecord/fish-eel/name' is 'Aal'", output);
		// StreamingAssets/Localization/german_fixes.txt (UTF-16 BE) replaces the shipped "1 Minute gespielt"
		Assert.Contains("In German key 'SaveFile/OneMinutePlayed' is 'Eine Minute gespielt'", output);
		// a row with only an English cell has no German entry: Localization.Get gives an empty string
		Assert.Contains("In German key 'FighterRecord/bandit/name' is ''", output);
		Assert.Contains("[Wwise] Loaded bank vo_german", output);
	}

	[Fact]
	public void AnEmptyGermanCellFallsBackToTheKeyOrToEnglishWhenAsked()
	{
		EngineLoop.Reset();
		EngineLoop.Init(Directory.CreateTempSubdirectory("bc-data").FullName);
		Localization loc = Localization.Instance;
		loc.LoadExternalStrings("Key\tEnglish\tGerman\nTest/Untranslated\tNot yet translated\t\n");
		loc.SetLanguage(Localization.Language.German);
		bool was = GlobalVars.Instance.showEnglishIfLocNotFound;
		try
		{
			Assert.Equal("Test/Untranslated", loc.Get("Test/Untranslated"));
			GlobalVars.Instance.Set("showEnglishIfLocNotFound", "true");
			Assert.Equal("Not yet translated", loc.Get("Test/Untranslated"));
		}
		finally
		{
			GlobalVars.Instance.Set("showEnglishIfLocNotFound", was.ToString());
			loc.SetLanguage(Localization.Language.English);
		}
	}

	[Fact]
	public void DissolveTurnedBackMidwayGoesOnFromWhereItWas()
	{
		EngineLoop.Reset();
		EngineLoop.Init(Directory.CreateTempSubdirectory("bc-data").FullName);
		DissolveEffect effect = new GameObject("visual").AddComponent<DissolveEffect>();
		AirshipRenderMaterialsManager materials = effect.GetComponent<AirshipRenderMaterialsManager>();
		void Run(System.Action set, int frames) { set(); CombatTests.RunFrames(frames); }

		// a second each way: half dissolved, then turned visible for longer than it takes to get back
		Run(() => effect.SetDissolvedInTimeSeconds(1.0f), 15);
		Run(effect.SetVisible, 24);
		Run(effect.SetDissolved, 24);
		Assert.Equal(0.8f, materials.dissolve, 2);
		// from half dissolved, fully dissolved before its time is up, then turned visible
		Run(effect.SetVisible, 9);
		Run(effect.SetDissolved, 24);
		Run(effect.SetVisible, 9);
		Assert.Equal(0.7f, materials.dissolve, 2);
	}

	// the popup prefab's named children: the scrollable label's box and text, the button template with its label
	static PopUpManager MakePopUps()
	{
		GameObject go = new GameObject("PopUpManager");
		go.SetActive(false);
		PopUpManager popups = go.AddComponent<PopUpManager>();
		Transform scrollable = go.transform.Find("m_scrollableLabelObject");
		new GameObject("ScrollableLabel_Body").AddComponent<AirshipUIScrollableBox>().transform.SetParent(scrollable, false);
		new GameObject("TextMeshPro_ScrollableLabel").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(scrollable, false);
		GameObject button = new GameObject("PopUpButton");
		button.AddComponent<AirshipButton>();
		new GameObject("PopUpButtonText").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
		go.transform.Find("m_buttons").GetComponent<AirshipButtonGroup>().m_defaultButtonTemplate = button;
		go.SetActive(true);
		return popups;
	}

	[Fact]
	public void APopupForcedFromAnAnswerStaysShownAndNoOtherAnswerRuns()
	{
		SessionTests.Boot();
		PopUpManager popups = MakePopUps();
		try
		{
			CombatTests.RunFrames(2);
			int no = 0;
			popups.ShowYesNoPopup("Menus/Title", "Menus/Body", () => popups.ShowOKPopup("Menus/Next", "Menus/Body", true), () => no++);
			CombatTests.RunFrames(2);
			popups.transform.Find("m_buttons").GetComponent<AirshipButtonGroup>().GetChildByIndex(0).onSelected.Invoke();
			CombatTests.RunFrames(30);
			Assert.Equal(0, no);
			Assert.True(popups.IsShown());

			// a countdown popup that runs out, whose cancel forces another
			popups.CloseCurrentPopup();
			CombatTests.RunFrames(30);
			int cancels = 0;
			popups.ShowCountdownPopup("Menus/Title", "Menus/Body", 0.5f, () => { if (++cancels == 1) popups.ShowOKPopup("Menus/Next", "Menus/Body", true); });
			CombatTests.RunFrames(45);
			Assert.Equal(1, cancels);
			Assert.True(popups.IsShown());
		}
		finally
		{
			Object.Destroy(popups.gameObject);
			EngineLoop.Frame();
		}
	}
}
