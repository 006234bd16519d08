/*
 * Replaces the whole scene with loadScene one frame after Start, but only when the active scene's
 * name matches ifLoadedLevelNameIs ignoring case; a blank name does nothing.
 */
using UnityEngine;
using System.Collections;

public class AutoLoadLevel : MonoBehaviour {
    public string ifLoadedLevelNameIs;

    public string loadScene;

    private IEnumerator Start()
    {
        if (!ifLoadedLevelNameIs.Blank())
        {
            var curScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLower();
            if (curScene == ifLoadedLevelNameIs.ToLower())
            {
                Debug.LogFormat("LoadLevel {0}", loadScene);
                yield return null;
                UnityEngine.SceneManagement.SceneManager.LoadScene(loadScene);
            }
        }
    }
}
