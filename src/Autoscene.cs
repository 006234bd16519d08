/*
 * Additively loads each scene named in addScenes, either from Awake or from Start, but only when
 * ifLoadedLevelNameIs is blank or matches the active scene's name ignoring case; otherwise the
 * object is destroyed straight away. Each scene loads either through an async coroutine or with a
 * blocking call. When makeAddedScenesChildren is set, makeSceneChild waits for the scene's root
 * object, merges that scene into the parent's scene and reparents the object. The shared fields
 * are cachedParentTransform, the async operations and loadingComplete. The self-destruct
 * coroutines read them to decide when this object can be removed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutoAddScene : MonoBehaviour {
	public bool makeAddedScenesChildren = true;

	public enum ELoadTime {
		Awake,
		Start
	}
	public ELoadTime m_loadTime;
	
	public bool loadAsync = true;
	
	public List<string> addScenes = new List<string>();
	private List<AsyncOperation> m_asyncLoadStates = new List<AsyncOperation>();
	private Transform cachedParentTransform {get;set;}
	public string ifLoadedLevelNameIs;
	int loadingComplete;
	
	void Awake() {
		if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
			return;
		
		if( m_loadTime == ELoadTime.Awake )
			loadSequence();
	}
	
	void Start() {
		if( m_loadTime == ELoadTime.Start )
			loadSequence();
	}
	
	void loadSequence() {
		// The parent is captured before any load, so every added scene is reparented under the
		// same transform. The filter in the next condition lower-cases both names, so "Town"
		// matches "town".
		cachedParentTransform = transform.parent;
		// if the current level is this level...
		if(ifLoadedLevelNameIs.Blank() || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLower() == ifLoadedLevelNameIs.ToLower()) {
			//... we're allowed to add another...
			List<string> loadedLevels = new List<string>();
			// for all possible levels...
			foreach(string sceneName in addScenes)  {
				// A name listed twice is loaded once. For ["A", "B", "A"], only A and B are
				// loaded, and the second A is logged as a warning.
				if (loadedLevels.Contains(sceneName)) {
					Debug.LogWarningFormat(this, "Ignoring duplicate scene to load: '{0}'", sceneName);
					continue;
				}

				Debug.LogFormat("LoadLevelAdditive {0}", sceneName);
				
				// Load the scene.
				if (loadAsync) {
					// StartCoroutine runs loadLevelAsync up to its first yield immediately, so its
					// operation is already in m_asyncLoadStates when asyncSelfDestruct is started
					// below.
					StartCoroutine(loadLevelAsync(sceneName));
				} else {
					// Times the blocking additive load for the log line below.
					SimpleTimer timeIt = new SimpleTimer();
					UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
					Debug.LogFormat("AutoAddScene loaded {0} - {1}ms", sceneName, timeIt.elapsedMS);

					if (makeAddedScenesChildren) {
						StartCoroutine(makeSceneChild(sceneName));
					}
				}
				loadedLevels.Add(sceneName);
			}

			if (loadAsync)
				StartCoroutine(asyncSelfDestruct());
			else
				StartCoroutine(selfDestruct());
		} else {
			// The active scene does not match, so nothing is loaded and the helper object is
			// removed.
			Destroy(gameObject);
		}
	}

	IEnumerator loadLevelAsync(string levelName) {
		AsyncOperation asyncState = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
		m_asyncLoadStates.Add(asyncState);

		// Wait for scene load to finish.
		yield return asyncState;

		if (makeAddedScenesChildren) {
			StartCoroutine(makeSceneChild(levelName));
		}
	}

	/// <summary>
	/// Polls once per frame until a GameObject named exactly like the scene exists. It then merges
	/// the scene into the cached parent's scene, reparents the object and counts one finished
	/// scene.
	/// </summary>
	IEnumerator makeSceneChild(string levelName) {
		GameObject sceneObj = null;
		
		while (sceneObj == null) {
			sceneObj = GameObject.Find(levelName);
			
			if (sceneObj != null) {
				UnityEngine.SceneManagement.SceneManager.MergeScenes(sceneObj.scene, cachedParentTransform.gameObject.scene);
				sceneObj.transform.parent = cachedParentTransform;
			} else {
				yield return null;
			}
		}
		
		loadingComplete++;
	}

	/// <summary>
	/// Waits on each recorded AsyncOperation in turn before destroying this object. Reparenting is
	/// not counted here.
	/// </summary>
	IEnumerator asyncSelfDestruct() {
		// Wait until all scenes have finished loading.
		foreach (AsyncOperation asyncState in m_asyncLoadStates) {
			while (!asyncState.isDone) {
				yield return null;
			}
		}

		// Destroy this object.
		Destroy(gameObject);
	}

	/// <summary>
	/// In the blocking path, this waits until loadingComplete, which makeSceneChild increments,
	/// reaches the number of entries in addScenes.
	/// </summary>
	IEnumerator selfDestruct() {
		// Wait until scene loading is complete
		while (loadingComplete < addScenes.Count) {
			yield return null;
		}
		
		// Destroy this object.
		Destroy(gameObject);
	}
}
