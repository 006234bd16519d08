/*
 * Loads a combat scene additively on request and looks up its root object by the scene's name.
 * That object is deactivated, its scene is merged into the active scene, and a clone is handed to
 * setCombatSceneCallback. Each frame it also drives the BattleArenaManager singleton's Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BC
{
    public class BattleArenaBehaviour : MonoBehaviour {
		public UnityEngine.Events.UnityAction<GameObject> setCombatSceneCallback;
		
		private IEnumerator loadCombatScene(SceneLoadInfo combatSceneInfo) {
			yield return StartCoroutine(combatSceneInfo.LoadScene(UnityEngine.SceneManagement.LoadSceneMode.Additive));
			GameObject loadedCombatScene = GameObject.Find(combatSceneInfo.sceneName);
			if (loadedCombatScene != null) {
				// Deactivating before Instantiate means the clone passed to the callback also
				// starts inactive.
				loadedCombatScene.SetActive(false);
				UnityEngine.SceneManagement.SceneManager.MergeScenes(loadedCombatScene.scene, UnityEngine.SceneManagement.SceneManager.GetActiveScene());

				// setCombatSceneCallback must be assigned before a load finishes, because it is
				// invoked without a check.
				setCombatSceneCallback((GameObject)Instantiate(loadedCombatScene));
			}
		}
		
		public void LoadCombatScene(SceneLoadInfo combatSceneInfo) {
			StartCoroutine(loadCombatScene(combatSceneInfo));
		}
		
		void Update () {
			BattleArenaManager.Instance.Update();
		}
    }
}
