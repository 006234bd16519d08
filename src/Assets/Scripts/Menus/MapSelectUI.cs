/*
 * Singleton menu that lists every TextAsset under Resources/Config/Maps as a button, sorted by
 * name. Loading the selected entry runs its asset through GlobalVars.RunTextAsset. The
 * map_select_pending_scene console command stores an asset bundle and scene name. Update sees the
 * pending scene and starts LoadPendingScene, which shows the loading screen, waits for resource
 * loads, sets debug flags and progression unlocks, loads the scene, then clears the pending
 * fields.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Events;

namespace BC
{
	public class MapSelectUI : UIBehaviourSingleton<MapSelectUI> 
	{
		AirshipButtonGroup configItemsGroup { get; set; }
		AirshipUIContainer uiContainer { get; set; }
		AirshipButton loadBtn { get; set; }
		AirshipButton cancelBtn { get; set; }

		/// <summary>
		/// A non-blank pendingScene starts a load. loadingScene stops Update from starting a second
		/// coroutine while one is running.
		/// </summary>
		string pendingScene { get; set; }
		string pendingSceneAssetBundle { get; set; }
		bool loadingScene { get; set; }

		/// <summary>
		/// Does nothing when the object is already in the requested state. Hiding also tells
		/// MainMenu that map select was cancelled.
		/// </summary>
		public void Show(bool visible) {
			if (gameObject.activeSelf != visible) {
				gameObject.SetActive (visible);

				if (visible) {
					configItemsGroup.TakeFocus ();
				} else {
					UIBehaviourSingleton<MainMenu>.Instance.OnCancelMapSelect ();
				}
			}
		}

		protected override void Awake ()
		{
			base.Awake ();

			UIBehaviourSingleton<MapSelectUI>.RegisterSingletonInstance (this);
			MapSelectUI instance = UIBehaviourSingleton<MapSelectUI>.Instance;

			uiContainer = GetComponent<AirshipUIContainer> ();

			GameObject go = null;
			go = gameObject.FindChildByName ("MapSelectSceneItems", true);
			if (go != null) {
				configItemsGroup = go.GetComponent<AirshipButtonGroup> ();
			}
			go = gameObject.FindChildByName ("LoadButton", true);
			if (go != null) {
				loadBtn = go.GetComponent<AirshipButton> ();
				loadBtn.onSelectedClicked.AddListener (OnLoadClicked);
			}

			go = gameObject.FindChildByName ("CancelButton", true);
			if (go != null) {
				cancelBtn = go.GetComponent<AirshipButton> ();
				cancelBtn.onSelected.AddListener (OnCancelClicked);
			}

			// The menu stays visible only when the active scene is named mapselectui, ignoring
			// case. Anywhere else it waits hidden for Show(true).
			if (SceneManager.GetActiveScene ().name.ToLower () != "mapselectui") {
				this.gameObject.SetActive (false);
			} else {
				gameObject.SetActive (true);	// Force to true for editing, otherwise has no effect.
			}
		}

		private void OnLoadClicked() {
			AirshipButton selButton = configItemsGroup.selectedButton;

			if (selButton != null) {
				MapSelectEntryUI hook = selButton.GetComponent<MapSelectEntryUI> ();
				// Entries whose data is not a TextAsset are ignored.
				TextAsset config = hook.data as TextAsset;
				if (config != null) {
					AkSoundEngine.PostEvent("stop_all", this.gameObject);
					Singleton<GlobalVars>.Instance.RunTextAsset (config, false);
				}
			}
		}

		[Tilde.ConsoleCommand("map_select_pending_scene", "Used only for map select configs.")]
		public static void Command_MapSelectPendingScene( string[] vals ) {
			// Takes the asset bundle first and the scene name second; any further arguments are
			// ignored. With no MapSelectUI instance the values are dropped.
			if (vals.Length < 2) {
				Debug.LogError ("USAGE: map_select_pending_scene [assetbundle] [scenename]");
				return;
			}

			if (UIBehaviourSingleton<MapSelectUI>.Exists) {
				UIBehaviourSingleton<MapSelectUI>.Instance.pendingSceneAssetBundle = vals [0];
				UIBehaviourSingleton<MapSelectUI>.Instance.pendingScene = vals [1];
			}
		}

		private void OnCancelClicked() {
			cancelBtn.selected = false;
			Show (false);
		}

		private void OnBack() {
			OnCancelClicked ();
		}

		private void OnSelectedJoypad(MapSelectEntryUI ui) {
			// Load the map...
			OnLoadClicked();
		}

		protected override void Start ()
		{
			// Fetch all maps and populate the list at the start, so that command line callers for the menu can be up to date asap.

			base.Start ();

			// Buttons are created in name order. Each entry gets the asset's name as its caption
			// and the asset itself as its data.
			List<TextAsset> sceneConfigs = GetMapConfigs ().ToList();
			foreach (TextAsset ta in sceneConfigs) {
				GameObject childObj = configItemsGroup.AddButtonReturnGameObject (null);
				if (childObj != null) {
					MapSelectEntryUI ui = childObj.GetComponent<MapSelectEntryUI> ();
					ui.Init (ta.name, ta);

					AirshipButton btn = childObj.GetComponent<AirshipButton>();
					// Selecting an entry by joypad loads it immediately.
					btn.onSelectedJoypad.AddListener (() => OnSelectedJoypad( ui ));
				}
			}

			uiContainer.AddInputCallback (RewiredConsts.Action.Back, UIKeyState.Pressed, OnBack);

			configItemsGroup.TakeFocus ();
		}

		private void Update() {
			if (!loadingScene && !pendingScene.Blank()) {
				loadingScene = true;	
				StartCoroutine (LoadPendingScene ());
			}
		}

		IEnumerator LoadPendingScene() {
			BehaviourSingleton<LoadingScreen>.Instance.Show (true);
			BehaviourSingleton<LoadingScreen>.Instance.SetResourceLoadStatus (0.0f);
			// Waiting one frame lets the loading screen appear before resource loading starts.
			yield return null;

			Singleton<ResourceSystem>.Instance.RequestLoads ();
			while (Singleton<ResourceSystem>.Instance.percentComplete < 100.0f) {
				// Progress is converted to a 0–1 fraction: 40 percent complete becomes 0.4.
				float percent = Singleton<ResourceSystem>.Instance.percentComplete / 100.0f;
				BehaviourSingleton<LoadingScreen>.Instance.SetResourceLoadStatus (percent);
				yield return null;
			}

			Singleton<GameState>.Instance.SetFlag("debugMapSelect", 1);
			Singleton<GlobalVars>.Instance.allBookUnlocked = true;
			Singleton<GlobalVars>.Instance.enableHiddenBestiaryEntries = true;
			Singleton<GlobalVars>.Instance.enableAllBestiaryKnowledge = true;

			// The unlocks accumulate. An average party level of 9 unlocks burstLvl1 and burstLvl2,
			// and 14 or more unlocks all three.
			int levelAve = Singleton<GameState>.Instance.GetAveragePartyLevel ();
			if (levelAve >= 6) {
				ProgressionRecord.UnlockRecord ("burstLvl1");
			}
			if (levelAve >= 8) {
				ProgressionRecord.UnlockRecord ("burstLvl2");
			}
			if (levelAve >= 14) {
				ProgressionRecord.UnlockRecord ("burstLvl3");
			}

			SceneLoadInfo sceneInfo = new SceneLoadInfo( pendingScene, pendingSceneAssetBundle );
			// Single mode replaces the currently loaded scenes.
			yield return StartCoroutine(sceneInfo.LoadScene(LoadSceneMode.Single));
			BehaviourSingleton<LoadingScreen>.Instance.SetStatus (string.Empty, 1.0f);
			yield return null;

			// Clearing these lets Update start another load only after a new pending scene is set.
			pendingScene = string.Empty;
			pendingSceneAssetBundle = string.Empty;
			loadingScene = false;
		}

		protected override void OnDestroy() {
			UIBehaviourSingleton<MapSelectUI>.DeregisterSingletonInstance (this);
			base.OnDestroy ();
		}

		protected override void OnEnable ()
		{
			base.OnEnable ();
		}

		protected override void OnDisable ()
		{
			base.OnDisable ();
		}

		protected IEnumerable<TextAsset> GetMapConfigs() {
			// Loads every asset of type TextAsset under any Resources/Config/Maps folder.
			var mapConfigs = Resources.LoadAll("Config/Maps", typeof(TextAsset));
			foreach (TextAsset ta in mapConfigs.OrderBy(ta => ta.name)) {
				yield return ta;
			}
		}
	}
}
