using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

namespace BC
{
	/// <summary>
	/// Keeps the root of the combat-common scene alive across scene loads. It stays inactive until
	/// ActivateCombatCommon is called.
	/// </summary>
	public class CombatCommonManager : MonoBehaviour
	{
		public SceneLoadInfo m_combatCommonLoadInfo;

		public CombatCommonManager() { }

		public static CombatCommonManager current { get; set; }

		GameObject combatSceneObj { get; set; }
		public bool isInit { get { return combatSceneObj != null; } }

		void Awake()
		{
			current = this;
		}

		void OnDestroy()
		{
			if (current == this)
			{
				current = null;
			}
		}

		public void Init()
		{
			// Calling Init again destroys the whole previous copy, including its dummy parent,
			// before loading anew.
			if (combatSceneObj != null)
			{
				Destroy(combatSceneObj.transform.root.gameObject);
				combatSceneObj = null;
			}

			StartCoroutine(init());
		}

		IEnumerator init()
		{
			if (m_combatCommonLoadInfo != null && combatSceneObj == null)
			{
				// load the scene in additive mode
				yield return StartCoroutine(m_combatCommonLoadInfo.LoadScene(LoadSceneMode.Additive));
				combatSceneObj = m_combatCommonLoadInfo.rootObject;

				// Deactivated straight after loading so nothing in it runs until
				// ActivateCombatCommon.
				combatSceneObj.SetActive(false);

				// and dont destroy the camera rig
				var dummyObj = new GameObject("DummyCombatCommonObject");
				dummyObj.SetActive(true);
				combatSceneObj.transform.SetParent(dummyObj.transform);
				// DontDestroyOnLoad only applies to root objects, hence the dummy parent.
				// Unloading the scene afterwards leaves the root alive.
				DontDestroyOnLoad(dummyObj);

				yield return null;

				yield return SceneManager.UnloadSceneAsync(m_combatCommonLoadInfo.sceneName);
			}
		}

		/// <summary>
		/// The combat common scene has been unloaded by SceneManager.UnloadSceneAsync(), while its root object was kept.
		/// Since we rely on a main camera, we need to reactivate that to target it, and we also need the CombatUI from the combat-common-objects scene and its materials to display properly.
		/// Furthermore, the CombatUI children aren't active from the inital load, so we need to tell it to load them up again.
		/// </summary>
		public void ActivateCombatCommon()
		{
			Util.LogWithTimestamp("ActivateCombatCommon reactivating");
			// This needs init to have finished; until then combatSceneObj is null.
			combatSceneObj.SetActive(true);
			combatSceneObj.GetComponentInChildren<CombatUI>().Init();
			BehaviourSingleton<BattleManager>.Instance.Init();
		}

		public void DeactivateCombatCommon()
		{
			StartCoroutine(_deactivateCombatCommon());
		}

		public static bool isUnloading { get; private set; }

		IEnumerator _deactivateCombatCommon()
		{
			Util.LogWithTimestamp("_deactivateCombatCommon begin");

			// isUnloading is static, so a second call made while one is in progress only logs and
			// returns.
			if (!isUnloading)
			{
				isUnloading = true;
				if (combatSceneObj != null)
				{
					Util.LogWithTimestamp("_deactivateCombatCommon Battle manager clearing");
					if (BehaviourSingleton<BattleManager>.Exists)
					{
						BehaviourSingleton<BattleManager>.Instance.Clear();
					}

					Util.LogWithTimestamp("_deactivateCombatCommon CombatUI clearing");
					// the cursors each have menus that we have to tell to clear their references
					combatSceneObj.GetComponentInChildren<CombatUI>().Clear();

					combatSceneObj.SetActive(false);
					yield return null;

					var unloadCo = StartCoroutine(BattleChasersApplication.UnloadUnusedAssets());
					if (unloadCo != null)
					{
						yield return unloadCo;
					}

					Util.LogWithTimestamp("_deactivateCombatCommon Assets unloaded");
				}

				isUnloading = false;
			}
			Util.LogWithTimestamp("_deactivateCombatCommon end");
		}
	}
}
