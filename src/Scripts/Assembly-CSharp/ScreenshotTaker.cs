/*
 * Saves a screenshot when the player's button 5 is pressed, or a four-times supersized one for
 * button 6. While a capture runs, a static flag blocks further ones. Antialiasing is turned off,
 * two frames pass before and after the capture, and the old setting is then restored.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using Rewired;

public class ScreenshotTaker : MonoBehaviour
{
	static bool m_takingScreenshot = false;
	Player playerInput { get; set; }

	void Start()
	{
		playerInput = ReInput.players.GetPlayer (BC.GlobalVars.Instance.currentPlayerId);
	}

	void Update()
	{
		if (m_takingScreenshot) {
			return;
		}

		if (playerInput.GetButtonDown (5)) {
			StartCoroutine (TakeScreenshot ("Battle Chasers Screenshot"));
		}

		if (playerInput.GetButtonDown (6)) {
			StartCoroutine (TakeScreenshot ("Battle Chasers High Res Screenshot", 4));
		}
	}

	IEnumerator TakeScreenshot(string filenamePrefix, int superSize = 0)
	{
		m_takingScreenshot = true;

		int prevAntialiasing = QualitySettings.antiAliasing;
		QualitySettings.antiAliasing = 0;

		// Some images (such as rewind effects) don't fully capture for 1-2 frames
		yield return null;
		yield return null;

		string rootPath = "/Screenshots/";
		if (!Directory.Exists (rootPath)) {
			Directory.CreateDirectory (rootPath);
		}
		string fn = FindUniqueFilename (rootPath + filenamePrefix);

		Application.CaptureScreenshot (fn, superSize);

		Debug.Log ("Saved screenshot at " + fn);

		yield return null;
		yield return null;

		QualitySettings.antiAliasing = prevAntialiasing;
		m_takingScreenshot = false;
	}

	string FindUniqueFilename(string prefix)
	{
		int number = 1;
		string filename = string.Empty;
		int maxAttempts = 100;
		while (maxAttempts-- > 0) {
			// Tries prefix0001.png, prefix0002.png and so on; if all 100 names exist, the loop
			// ends with the 0100 name and it is returned.
			filename = string.Format ("{0}{1:D4}.png", prefix, number);
			if (File.Exists (filename)) {
				number++;
			} else {
				break;
			}
		}
		return filename;
	}
}
