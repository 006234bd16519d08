/*
 * Runs a fishing mini-game that lives as a child hierarchy under one MonoBehaviour. Awake finds
 * the named children, caches them and hides most of them. OnEnable makes this instance the static
 * current one, fills the fish area until one fill succeeds, and turns on fishing input.
 * StartFishing and EndFishing run fade coroutines that swap the dungeon and fishing views. The
 * exit coroutine deactivates this object, so OnDisable clears current and turns fishing input off.
 * fishQuantity, fishSelectionTable and fishLevel must be set before the object is enabled for fish
 * to spawn.
 */
using System.Collections;
using Corale.Colore.Razer.Keyboard;
using I2.Loc;
using UnityEngine;

namespace BC
{
	public class FishingManager : MonoBehaviour 
	{  
		/// <summary>
		/// Backing field for current, set in OnEnable; OnDisable sets it back to null whatever
		/// instance it holds.
		/// </summary>
		private static FishingManager m_Current;

		private Transform m_cachedTransform;
		public Transform cachedTransform
		{
			get
			{
				// Looks up the transform once, on first access, and reuses it after that.
				if (m_cachedTransform == null)
				{
					m_cachedTransform = (transform as Transform);
				}
				
				return m_cachedTransform;
			}
		}

		public static FishingManager current
		{
			get { return m_Current; }
			private set { m_Current = value; }
		}

		Texture2D backgroundTexture {get;set;}

		GameObject cameras {get;set;}

		GameObject visuals {get;set;}
		GameObject defeatUI {get;set;}
		GameObject powerReelGlow {get;set;}

		GameObject reelBoostUI {get;set;}
		
		GameObject victoryUI {get;set;}
		TMPro.TextMeshProUGUI victoryFishName {get;set;}
		TMPro.TextMeshProUGUI victoryFlavorText {get;set;}
		TMPro.TextMeshProUGUI victoryFishWeight {get;set;}
		UnityEngine.UI.Image victoryFishImage {get;set;}
		GameObject victoryFishNew {get;set;}

		GameObject victoryFishNewRecord {get;set;}
		
		FishingPlayer fisherman {get;set;}
		
		Transform spawnPoint {get;set;}
		public Transform poolEnd {get;private set;}
		
		FishSpawner fishSpawner {get;set;}

		public FishSelectionTable fishSelectionTable {get;set;}

		public int fishQuantity {get;set;}

		/// <summary>
		/// When no FishSpawner child was found in Awake, this falls back to the configured
		/// quantity, so it reads as "all remaining".
		/// </summary>
		public int fishRemaining
		{
			get
			{
				if (fishSpawner != null)
				{
					return fishSpawner.remainingFishCount;
				}
				else
				{
					return fishQuantity;
				}
			}
		}

		public int fishLevel {get;set;}

		/// <summary>
		/// Stays true until a fill succeeds, so a later enable with a positive quantity can still
		/// spawn; after that, re-enabling never repopulates.
		/// </summary>
		bool spawnFish = true;

		/// <summary>
		/// Each lookup result is used at once, so the prefab must contain every named child. The
		/// victory text and image children are resolved before victoryUI is hidden.
		/// </summary>
		void Awake()
		{
			GameObject backgroundObj = this.gameObject.FindChildByName("FishingBackground");
			backgroundObj.SetActive(false);
			
			GameObject fishermanObj = this.gameObject.FindChildByName("FishingPlayer");
			fisherman = fishermanObj.GetComponent<FishingPlayer>();
			
			GameObject spawnObj = this.gameObject.FindChildByName("SpawnPoint");
			spawnPoint = spawnObj.transform;

			GameObject endObj = this.gameObject.FindChildByName ("WaterEnd");
			poolEnd = endObj.transform;
			
			visuals = this.gameObject.FindChildByName("FishingMain");
			visuals.SetActive(false);

			defeatUI = this.gameObject.FindChildByName("Canvas_Defeat");
			defeatUI.SetActive(false);

			reelBoostUI = this.gameObject.FindChildByName("Reel_Boost_UI");
			reelBoostUI.SetActive(false);
			// Unlike the other panels, this glow is not hidden here and keeps its scene state
			// until SetPowerReel is called.
			powerReelGlow = this.gameObject.FindChildByName("PowerReelHighlight");

			victoryUI = this.gameObject.FindChildByName("Canvas_Victory");

			GameObject victoryFishNameObj = victoryUI.FindChildByName("Fish_Caught_Text");
			victoryFishName = victoryFishNameObj.GetComponent<TMPro.TextMeshProUGUI>();

			GameObject victoryFlavorObj = victoryUI.FindChildByName("Flavor_Text");
			victoryFlavorText = victoryFlavorObj.GetComponent<TMPro.TextMeshProUGUI>();

			GameObject victoryFishImageObj = victoryUI.FindChildByName("Result_Fish");
			victoryFishImage = victoryFishImageObj.GetComponent<UnityEngine.UI.Image>();

			victoryFishWeight = victoryUI.FindChildByName("WeightValue").GetComponent<TMPro.TextMeshProUGUI>();
			victoryFishNew = victoryUI.FindChildByName("NewTag");
			victoryFishNewRecord = victoryUI.FindChildByName("Weight_NewRecord");
			victoryUI.SetActive(false);

			cameras = this.gameObject.FindChildByName("Cameras");
			cameras.SetActive(false);
			
			// Passing true includes inactive children, so the spawner is found even though the
			// visuals were just hidden.
			fishSpawner = this.gameObject.GetComponentInChildren<FishSpawner>(true);
		}

		void OnEnable()
		{
			current = this;
			
			if (spawnFish)
			{
				// A zero quantity or a missing spawner skips the fill and leaves spawnFish true.
				if (fishSpawner != null && fishQuantity > 0)
				{
					fishSpawner.numFishToSpawn = fishQuantity;
					fishSpawner.fishSelectionTable = fishSelectionTable;
					fishSpawner.PopulateFishArea(fishLevel);
					spawnFish = false;
				}
			}

			InputSchemeManager.Instance.TurnOnSchemes(InputSchemeType.Fishing);
		}

		void OnDisable()
		{
			current = null;

			if (visuals != null)
			{
				visuals.SetActive(false);
			}
			InputSchemeManager.Instance.TurnOffSchemes(InputSchemeType.Fishing);
		}

		void OnDestroy()
		{
			if (backgroundTexture != null)
			{
				Destroy(backgroundTexture);
			}

			// Releases resources for every record in FishRecord.All, not only the fish spawned by
			// this instance.
			foreach (var item in FishRecord.All)
			{
				item.ReleaseResources();
			}
		}

		public void ShowDefeat(bool active)
		{
			defeatUI.SetActive(active);
		}
		/// <summary>
		/// When active is true, fish must be non-null because playVictory reads fish.fishRecord.
		/// Hiding the panel does not stop a victory coroutine that is already running.
		/// </summary>
		public void ShowVictory(bool active, Fish fish = null, ItemInstance item = null, int totalToAdd = 0)
		{
			victoryUI.SetActive(active);

			if (active)
			{
				StartCoroutine(playVictory(fish,item,totalToAdd));
			}
		}

		IEnumerator playVictory(Fish fish, ItemInstance item, int totalToAdd)
		{
			victoryFishName.text = fish.fishRecord.displayName;
			victoryFlavorText.text = fish.fishRecord.description;

			victoryFishImage.sprite = fish.fishRecord.portrait;
			victoryFishWeight.text = fish.weight.ToString("0.0");

			// The "new" tag shows only when the catch count is zero. The stored largest value is
			// divided by 10: a stored 123 gives 12.3, so a 12.5 fish shows the new-record tag.
			bool hasBeenCaught = fish.fishRecord.GetNumCaught() > 0;
			float largestCaught = fish.fishRecord.GetLargestCaught()/10f;
			victoryFishNew.SetActive(!hasBeenCaught);
			victoryFishNewRecord.SetActive(fish.weight > largestCaught);

			string soundEvent = null;

			// Rarity3 and Rarity4 share one event. Any other rarity leaves soundEvent null, so no
			// sound is posted.
			switch (fish.fishRecord.itemReward.defaultRarity)
			{
				case (ItemRarity.Rarity0):
					soundEvent = "fish_catch_common";
				break;

				case (ItemRarity.Rarity1):
					soundEvent = "fish_catch_uncommon";
				break;

				case (ItemRarity.Rarity2):
					soundEvent = "fish_catch_rare";
				break;

				case (ItemRarity.Rarity3):
					soundEvent = "fish_catch_epic";
				break;

				case (ItemRarity.Rarity4):
					soundEvent = "fish_catch_epic";
				break;
			}

			if (string.IsNullOrEmpty(soundEvent) == false)
			{
				AkSoundEngine.PostEvent(soundEvent, this.gameObject);
			}

			// The item toast waits 1.5 s so the panel shows first; with no item, the coroutine
			// ends at once.
			if (item != null)
			{
				yield return new WaitForSeconds(1.5f);
				ToastManager.Instance.ShowItemToast(item, totalToAdd);
			}
		}

		public void SetFishermanVisual(FighterStats fighter)
		{
			fisherman.SetVisual(fighter);
			fisherman.cachedTransform.position = spawnPoint.transform.position;
		}

		/// <summary>
		/// Every call adds another instance under FishingArt, placed at its position and rotation.
		/// The tackle box child is hidden only if the prefab contains it.
		/// </summary>
		public void LoadArtPrefab(GameObject artObj)
		{
			GameObject fishingArt = this.gameObject.FindChildByName("FishingArt");

			Transform fishingArtTrans = fishingArt.transform;
			var instObj = Object.Instantiate(artObj, fishingArtTrans.position, fishingArtTrans.rotation) as GameObject;
			var instTranform = instObj.transform;
			instTranform.SetParent(fishingArtTrans);

			var tackleBoxObj = instObj.FindChildByName("Dn_LootCrate_TackleBox_A");

			if (tackleBoxObj != null)
			{
				tackleBoxObj.SetActive(false);
			}
		}

		public void StartFishing()
		{
			StartCoroutine(startFishingSequence());
		}

		IEnumerator startFishingSequence()
		{
			if (backgroundTexture != null)
			{
				Destroy(backgroundTexture);
			}

			// The fisherman is disabled first, and the waits across a physics step, 0.1 s and the
			// end of a frame pass before the fade starts.
			fisherman.gameObject.SetActive(false);
			yield return new WaitForFixedUpdate();
			yield return new WaitForSeconds(0.1f);
			yield return new WaitForFixedUpdate();
			yield return new WaitForEndOfFrame();

			ScreenFade.Instance.FadeToBlack(0.25f);
			yield return new WaitForSeconds(0.25f);
			
			// The views are swapped while the screen is black, about 0.25 s after the fade-out
			// starts.
			visuals.SetActive(true);
			fisherman.cachedTransform.position = spawnPoint.transform.position;
			
			BCDungeon.DungeonMaster.Instance.DisableCurrentDungeon();
			fisherman.gameObject.SetActive(true);
			FishingUI.current.Show();
			ScreenFade.Instance.FadeFromBlack(0.25f, 0.25f);
			yield return new WaitForSeconds(0.25f);

			// Cameras come on only after the fade-in wait, and "startFishing" is sent 0.25 s
			// later, roughly 0.85 s after the start plus frame waits.
			cameras.SetActive(true);
			yield return new WaitForSeconds(0.25f);
			
			SimpleEventSystem.Instance.NotifyEvent("startFishing");
		}

		public void EndFishing()
		{
			StartCoroutine(stopFishingSequence());
		}

		public void ToggleReelUI(bool active)
		{
			reelBoostUI.SetActive(active);
		}

		public void SetPowerReel(bool active)
		{
			powerReelGlow.SetActive(active);
		}

		IEnumerator stopFishingSequence()
		{
			ScreenFade.Instance.FadeToBlack(0.25f);
			yield return new WaitForSeconds(0.25f);
			
			fisherman.cachedTransform.position = spawnPoint.position;
			cameras.SetActive(false);

			// The dungeon is restored while the screen is still black.
			BCDungeon.DungeonMaster.Instance.EnableCurrentDungeon();

			// Unfreezing and the fighter reload happen only when a dungeon player exists.
			if (DungeonPlayer.Instance != null)
			{
				DungeonPlayer.Instance.frozen = false;
				DungeonCombatUI.Instance.ReloadFighter();
			}

			BCDungeon.DungeonMaster.Instance.ResumeDungeonAudio();
			ScreenFade.Instance.FadeFromBlack(0.5f, 0.0f);
			// Deactivating runs OnDisable, and Unity stops this object's coroutines, so the wait
			// after this line does not resume.
			this.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Serializable so Unity can show and store rod tuning in the inspector; new instances start
	/// with these defaults.
	/// </summary>
	[System.Serializable]
	public class FishingRodStats
	{
		public float reelSpeed = 3;
		public float lineStrength = 1;
		public float powerModeFactor = 1.2f;
		public float powerModeTime = 2;
		public float powerModeDelay = 10;

		public float lineSnapTolerance = 0.15f;
	}

	/// <summary>
	/// Serializable fish tuning; only directionalChangeTime has a non-zero default.
	/// </summary>
	[System.Serializable]
	public class FishStats
	{
		public float fishingLineSnapTimeSeconds;
		public float directionalChangeTime = 1;
		public float turnSpeed;
		public float swimSpeed;
		public float weight;
	}
}
