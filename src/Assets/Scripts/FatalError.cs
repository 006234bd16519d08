using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BC
{
	// An error the game cannot go on from (bad data, a scene that did not load, an exception during start-up).
	// The error is logged and the game is stopped: time is frozen and the application is asked to quit.
	// Callers go on after Halt returns, so Halt never throws.
	public static class FatalError
	{
		public static void Halt(string message)
		{
			Debug.LogError("FATAL ERROR: " + message);
			Stop();
		}

		public static void Halt(Exception e)
		{
			Debug.LogError("FATAL ERROR: " + (e != null ? e.GetType().Name + ": " + e.Message : "unknown exception"));
			Debug.LogException(e);
			Stop();
		}

		// Halts unless the scene is valid and has finished loading.
		public static void VerifyScene(Scene scene)
		{
			if (!scene.IsValid())
			{
				Halt("Scene is not valid. Was it added to the build and loaded?");
			}
			else if (!scene.isLoaded)
			{
				Halt(string.Format("Scene '{0}' is not loaded.", scene.name));
			}
		}

		private static void Stop()
		{
			Time.timeScale = 0.0f;
			Application.Quit();
		}
	}
}
