/*
 * Exposes a scene name plus two actions grouped by Category attributes: Load opens the named
 * scene, and Reset reloads the active one.
 */
using System.ComponentModel;
using UnityEngine.SceneManagement;

/// <summary>
/// Sample configuration data.
/// </summary>
public class SROptions
{
	private string mSceneName;
	
	[Category("Load Scene")]
	public string Scene {
		get {
			return mSceneName;
		}
		set {
			mSceneName = value;
		}
	}

	[Category("Load Scene")]
	public void Load()
	{
		SceneManager.LoadScene(mSceneName);
	}

	[Category("Stuff")]
	public void Reset()
	{
		// Reloads the current scene by loading it again under its own name.
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}
}
