using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
	/// <summary>
	/// Save Load UI Shown on main menu
	/// </summary>
	public class SaveLoadUI : UIBehaviourSingleton<SaveLoadUI>
	{
		/// <summary>
		/// Hidden is the only state in which Update deactivates the root, so any Show during the
		/// hide transition keeps it visible.
		/// </summary>
		private enum SaveLoadState
		{
			Hidden,
			Save,
			Load
		}

		// Unity GameObjects we need direct access to.
		private GameObject uiObject { get; set; }
		
		private AirshipUIRoot uiRoot { get; set; }
		private Animator animator { get; set; }
		private AirshipButtonGroup savesButtonGroup { get; set; }
		private List<SaveSlotUI> saveSlots { get; set; }
		private AirshipButton confirmButton { get; set; }
		private AirshipButton cancelButton { get; set; }
		private AirshipButton mapSelectButton { get; set; }

		// Local Fields
		private SaveLoadState m_state = SaveLoadState.Hidden;
		private float m_hideStartTime;
		private int m_selectedSaveIndex;

		#region MonoBehaviour Implementation
		protected override void Awake()
		{
			base.Awake();
			UIBehaviourSingleton<SaveLoadUI>.RegisterSingletonInstance(this);
			saveSlots = new List<SaveSlotUI>();

			// The root and these children are found by name. The later code uses the button group,
			// cancel button and map select button without null checks, so the hierarchy is
			// expected to contain them.
			uiObject = gameObject.FindChildByName("SaveLoadUIRoot");
			uiRoot = uiObject.GetComponent<AirshipUIRoot>();
			animator = uiObject.GetComponent<Animator>();
			GameObject sbg = uiObject.FindChildByName("SavesButtonGroup");
			if (sbg != null)
				savesButtonGroup = sbg.GetComponent<AirshipButtonGroup>();
			GameObject cgb = uiObject.FindChildByName("ConfirmButton");
			if (cgb != null)
			{
				confirmButton = cgb.GetComponent<AirshipButton>();
				confirmButton.onSelected.AddListener(OnConfirmClicked);
			}
			GameObject cab = uiObject.FindChildByName("CancelButton");
			if (cab != null)
			{
				cancelButton = cab.GetComponent<AirshipButton>();
				cancelButton.onSelected.AddListener(OnCancelClicked);
			}
			GameObject msb = uiObject.FindChildByName("MapSelectButton");
			if (msb != null)
			{
				mapSelectButton = msb.GetComponent<AirshipButton>();
				mapSelectButton.onSelected.AddListener(OnMapSelectClicked);
			}

		}

		protected override void Start()
		{
			base.Start();
			savesButtonGroup.Clear();

			//generate the save/load buttons in the save list
			for (int i = 0; i < GameState.MAX_SAVE_FILE_SLOTS; i++)
			{
				// This gives each listener its own copy of the slot index. All the lambdas would
				// otherwise share the one loop variable and see its final value.
				int index = i;
				// Add a button
				GameObject slotGO = savesButtonGroup.AddButtonReturnGameObject();
				if (slotGO != null)
				{
					SaveSlotUI ssui = slotGO.GetComponent<SaveSlotUI>();
					//remember the buttons
					ssui.button.onFocused.AddListener(() => FocusSave(index));
					ssui.button.onSelectedJoypad.AddListener(() => SelectSave(index));
					//function to delete selected saves
					ssui.deleteButton.onSelected.AddListener(delegate {
						// Hide the delete button
						ssui.deleteButton.selected = false;
						// This deletes the slot at m_selectedSaveIndex, which is set by focus,
						// rather than this slot's own index.
						OnDeleteSelectedSlot(null); 
					});
					saveSlots.Add(ssui);
				}
			}

			// These event names must match the listener registrations below, or the key presses
			// reach nothing.
			uiRoot.AddInputEvent(80, UIKeyState.Pressed, "deleteSelectedSaveSlot");
			uiRoot.AddInputEvent(3, UIKeyState.Pressed, "closeSaveLoad");

			// Register an event so our InputOptions class can make us delete the currently selected Slot
			SimpleEventSystem.Instance.RegisterEventListener("deleteSelectedSaveSlot",
				OnDeleteSelectedSlot);

			// Register an event so we can be told to close
			SimpleEventSystem.Instance.RegisterEventListener("closeSaveLoad",
				OnCloseSaveLoad);

			// The panel starts hidden, and Hide stamps the hide time, so Update deactivates the
			// root after the transition.
			Hide();
		}

		protected override void OnDestroy()
		{
			UIBehaviourSingleton<SaveLoadUI>.DeregisterSingletonInstance(this);
			SimpleEventSystem.Instance.DeregisterEventListener("deleteSelectedSaveSlot",
				OnDeleteSelectedSlot);

			SimpleEventSystem.Instance.DeregisterEventListener("closeSaveLoad",
				OnCloseSaveLoad);

			base.OnDisable();
		}
		#endregion

		public void Populate()
		{
			// The refs are indexed by slot position, so the array needs at least saveSlots.Count
			// entries. A null entry makes that slot empty. Slots are labelled from 1, and at least
			// one slot must exist for the auto-select below.
			SaveFileRef[] refData = GameState.Instance.GetSaveFileRefs(false);
			// Raw population of the buttons
			for (int i = 0; i < saveSlots.Count; ++i)
				saveSlots[i].Populate(i + 1, refData[i]);
			// Auto-select the first slot
			saveSlots[0].button.selected = true;
			savesButtonGroup.TakeFocus();
		}

		#region Button Methods
		/// <summary>
		/// A button to trigger if a user confirms the focused save slot
		/// </summary>
		private void OnConfirmClicked()
		{
			confirmButton.selected = false;
			// Confirm acts on the last focused slot, not on the confirm button itself.
			SelectSave(m_selectedSaveIndex);
		}

		/// <summary>
		/// Remember the focused save slot index and select its button
		/// </summary>
		private void FocusSave(int index)
		{
			m_selectedSaveIndex = index;
			savesButtonGroup.SelectButtonByIndex(index);
		}

		/// <summary>
		/// Take a user selected index and tell the main menu to use it as its new save game
		/// </summary>
		private void SelectSave(int index)
		{
			// loadable is also true for empty slots, so picking an empty slot still goes to the
			// main menu. Only a filled slot with an invalid ref gets the corrupt-file popup.
			if (saveSlots[index].loadable)
			{
				m_selectedSaveIndex = index;
				MainMenu.Instance.SelectSaveSlot(m_selectedSaveIndex);
				Hide();
			}
			else
			{
				PopUpManager.Instance.ShowOKPopup(
					title: "SaveLoadUI/CorruptFileTitle",
					body: "SaveLoadUI/CorruptFileBody");
			}
		}

		private void DeleteSave(int index)
		{
			// Deletion completes through the callback, which repopulates the list and re-selects
			// slot 0.
			GameState.Instance.DeleteSave(index, OnDeleteSaveCompleted);
		}

		public void OnDeleteSaveCompleted()
		{
			Populate();
			savesButtonGroup.TakeFocus();
		}

		private void OnDeleteSelectedSlot(GenericContainer data)
		{
			// A delete request on an empty slot is ignored without a popup.
			if (!saveSlots[m_selectedSaveIndex].empty)
			{
				// Popup!
				PopUpManager.Instance.ShowYesNoPopup(
					title: Localization.Instance.Get("SaveLoadUI/DeleteConfirmTitle"),
					body: Localization.Instance.Get("SaveLoadUI/DeleteConfirmText"),
					yesCallback: ConfirmDelete,
					noCallBack: CancelDelete);
			}
		}
		private void ConfirmDelete()
		{
			DeleteSave(m_selectedSaveIndex);
			// Focus returns as soon as the delete is requested, before the completion callback
			// runs.
			savesButtonGroup.TakeFocus();
		}
		private void CancelDelete()
		{
			savesButtonGroup.TakeFocus();
		}

		/// <summary>
		/// A button to trigger if a user selects "Cancel" from the menu
		/// </summary>
		private void OnCancelClicked()
		{
			cancelButton.selected = false;
			OnCloseSaveLoad(null);
		}

		/// <summary>
		/// A button to trigger if a user selects "MapSelect" from the menu
		/// </summary>
		private void OnMapSelectClicked()
		{
			mapSelectButton.selected = false;
			MainMenu.Instance.OpenMapSelect(mapSelectButton);
		}

		private void OnCloseSaveLoad(GenericContainer data)
		{
			Hide();

			// Let the main menu know
			MainMenu.Instance.CancelLoad();
		}
		#endregion

		public void ShowSave()
		{
			m_state = SaveLoadState.Save;
			uiRoot.enabled = true;
			uiObject.SetActive(true);
			animator.SetBool("show", true);
			Populate();
			savesButtonGroup.TakeFocus();
			mapSelectButton.gameObject.SetActive(GlobalVars.Instance.showMapSelect);
		}

		/// <summary>
		/// Show this menu and list out a bunch of save game slots with data for each
		/// </summary>
		public void ShowLoad()
		{
			// This matches ShowSave except for the state it records.
			m_state = SaveLoadState.Load;
			uiRoot.enabled = true;
			uiObject.SetActive(true);
			animator.SetBool("show", true);
			Populate();
			savesButtonGroup.TakeFocus();
			mapSelectButton.gameObject.SetActive(GlobalVars.Instance.showMapSelect);
		}

		/// <summary>
		/// Hide the UI
		/// </summary>
		public void Hide()
		{
			m_state = SaveLoadState.Hidden;
			cancelButton.selected = false;
			uiRoot.enabled = false;
			// This uses unscaled time so the panel still finishes hiding while the game is paused.
			m_hideStartTime = Time.unscaledTime;
			animator.SetBool("show", false);
		}

		private void Update()
		{
			if (m_state == SaveLoadState.Hidden)
			{
				// The root is deactivated 0.3 s after Hide, once the close animation has had time
				// to play.
				if (Slomo.HasTimePassedUnscaled(m_hideStartTime, .3f/*transitionLength*/))
					uiObject.SetActive(false);
			}
		}
	}
}
