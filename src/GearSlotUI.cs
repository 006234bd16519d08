/*
 * Shows one equipment slot: the slot's icon and localized name, plus the equipped item's icon,
 * rarity-coloured name and required level. The item comes either from a directly assigned
 * ItemInstance or from a hero's FighterStats looked up by slot. Assigning either source clears the
 * other and marks the view dirty, and Update redraws only while it is dirty. Right-click opens the
 * shared context menu, where Unequip broadcasts "onSlotUnequip" with the slot. HelpScreenBase is a
 * pausing overlay that tracks its current instance per type and closes on select input after a
 * short delay.
 */
using System;
using System.Runtime.CompilerServices;
using BC;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GearSlotUI : MonoBehaviour
{
	private static LocString levelLocStr { get; set; }

	public FighterStats heroStats
	{
		get
		{
			return this.m_heroStats;
		}
		set
		{
			this.m_equippedItem = null;
			this.m_heroStats = value;
			this.m_isDirty = true;
		}
	}

	public ItemRecord.Type equipSlot
	{
		get
		{
			return this.m_equipSlot;
		}
		// The icon changes only when the slot really changes, but the name is localized again on
		// every assignment; OnFontsChanged relies on this by assigning the slot to itself.
		set
		{
			if (this.m_equipSlot != value)
			{
				this.m_equipSlot = value;
				this.slotIconImage.sprite = BigBookUI.GearTypeIcons[this.m_equipSlot];
			}
			this.slotNameText.text = Singleton<Localization>.Instance.Get("ItemType/" + this.equipSlot.ToString());
		}
	}

	public ItemInstance equippedItem
	{
		get
		{
			// A directly assigned item wins; otherwise the hero's item in this slot at index 0 is
			// used, or null when neither source is set.
			return (this.m_equippedItem != null) ? this.m_equippedItem : ((this.heroStats != null) ? this.heroStats.GetEquipped(this.equipSlot, 0) : null);
		}
		set
		{
			this.m_heroStats = null;
			this.m_equippedItem = value;
			this.m_isDirty = true;
		}
	}

	private TextMeshProUGUI nameText { get; set; }

	private TextMeshProUGUI slotNameText { get; set; }

	private Image slotIconImage { get; set; }

	private ItemIconUI iconUI { get; set; }

	private TextMeshProUGUI levelLabel { get; set; }

	public AirshipButton button { get; private set; }

	private void Awake()
	{
		if (GearSlotUI.levelLocStr == null)
		{
			GearSlotUI.levelLocStr = new LocString("BookUI/ItemLevel");
		}
		this.iconUI = base.gameObject.GetComponent<ItemIconUI>();
		this.nameText = base.gameObject.FindChildByName("Name", true).GetComponent<TextMeshProUGUI>();
		this.slotNameText = base.gameObject.FindChildByName("SlotName", true).GetComponent<TextMeshProUGUI>();
		this.slotIconImage = base.gameObject.FindChildByName("SlotIcon", true).GetComponent<Image>();
		this.button = base.GetComponent<AirshipButton>();
		GameObject gameObject = base.gameObject.FindChildByName("LvlLabel", true);
		if (gameObject != null)
		{
			this.levelLabel = gameObject.GetComponent<TextMeshProUGUI>();
		}
		this.m_isDirty = true;
	}

	private void Start()
	{
		this.button.onRightClick.AddListener(new UnityAction(this.OnRightClick));
		this.UpdateVisual();
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFontsChanged", new UnityAction<GenericContainer>(this.OnFontsChanged));
	}

	private void OnDestroy()
	{
		// A new delegate for the same instance and method compares equal, so this removes the
		// listener added in Start.
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFontsChanged", new UnityAction<GenericContainer>(this.OnFontsChanged));
	}

	private void OnFontsChanged(GenericContainer data)
	{
		this.equipSlot = this.equipSlot;
	}

	private void OnDisable()
	{
		// Resets the shared menu if this slot opened it, so the menu does not stay up after the
		// slot is disabled.
		if (this.m_currentContextMenu != null)
		{
			this.m_currentContextMenu.Reset();
			this.m_currentContextMenu = null;
		}
	}

	private void OnRightClick()
	{
		ItemInstance itemInstance = this.equippedItem;
		if (itemInstance == null)
		{
			return;
		}
		if (this.m_currentContextMenu == null)
		{
			this.m_currentContextMenu = UIBehaviourSingleton<BigBookUI>.Instance.contextMenu;
		}
		this.m_currentContextMenu.Reset();
		this.m_currentContextMenu.AddChoice(Singleton<Localization>.Instance.Get("ItemContextMenu/unequip"), GearSlotUI.ContextMenuChoice.Unequip);
		this.m_currentContextMenu.AddChoice(Singleton<Localization>.Instance.Get("ItemContextMenu/cancel"), GearSlotUI.ContextMenuChoice.Cancel);
		this.m_currentContextMenu.Show(base.gameObject, new UnityAction<object>(this.OnContextMenuChoice), true);
	}

	private void OnContextMenuChoice(object data)
	{
		// A null choice returns without refocusing, while Cancel falls through to refocus the slot
		// button.
		if (data == null)
		{
			return;
		}
		switch ((GearSlotUI.ContextMenuChoice)data)
		{
		case GearSlotUI.ContextMenuChoice.Unequip:
		{
			GenericContainer genericContainer = new GenericContainer();
			genericContainer.Set<GearSlotUI>("slot", this);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("onSlotUnequip", genericContainer);
			break;
		}
		}
		this.button.TakeFocus();
	}

	private void Update()
	{
		this.UpdateVisual();
	}

	private void UpdateVisual()
	{
		if (!this.m_isDirty)
		{
			return;
		}
		// A slot left at the enum's default value draws nothing, yet the dirty flag is still
		// cleared.
		if (this.equipSlot != default(ItemRecord.Type))
		{
			ItemInstance itemInstance = this.equippedItem;
			if (itemInstance != null)
			{
				this.iconUI.data = itemInstance;
				this.nameText.text = itemInstance.record.name;
				this.nameText.color = itemInstance.GetRarityLevelColor();
				if (this.levelLabel != null)
				{
					// The level label shows only for items whose minEquipLevel is above 0; it is
					// optional, so it may be null.
					if (itemInstance.record.minEquipLevel > 0)
					{
						this.levelLabel.gameObject.SetActive(true);
						this.levelLabel.text = GearSlotUI.levelLocStr.Format(new object[]
						{
							itemInstance.record.minEquipLevel
						});
					}
					else
					{
						this.levelLabel.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				this.iconUI.data = null;
				this.nameText.text = string.Empty;
				if (this.levelLabel != null)
				{
					this.levelLabel.gameObject.SetActive(false);
				}
			}
		}
		this.m_isDirty = false;
	}

	private bool m_isDirty;

	private ContextMenuUI m_currentContextMenu;

	private FighterStats m_heroStats;

	private ItemRecord.Type m_equipSlot;

	private ItemInstance m_equippedItem;

	private enum ContextMenuChoice
	{
		Unequip,
		Cancel
	}
}

namespace BC {
/// <summary>
/// Each closed type T has its own static current, so different help screens are tracked apart. An
/// instance pauses Slomo while enabled and restores the earlier paused state when disabled.
/// </summary>
public class HelpScreenBase<T> : UIBehaviour where T : UIBehaviour
{
	public static bool Exists
	{
		get
		{
			return HelpScreenBase<T>.current != null;
		}
	}

	public static T current { get; private set; }

	private Player playerInput { get; set; }

	protected override void Start()
	{
		base.Start();
		this.playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
		// Hidden once at startup, so OnDisable undoes the pause set by the first OnEnable.
		base.gameObject.SetActive(false);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// The cast yields null if this object is not a T.
		HelpScreenBase<T>.current = ((object)this as T);
		this.m_lastPausedState = Singleton<Slomo>.Instance.paused;
		Singleton<Slomo>.Instance.SetPaused(true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Singleton<Slomo>.Instance.SetPaused(this.m_lastPausedState);
		if (HelpScreenBase<T>.current == this)
		{
			HelpScreenBase<T>.current = null;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (HelpScreenBase<T>.current == this)
		{
			HelpScreenBase<T>.current = null;
		}
	}

	public void Show(bool show)
	{
		base.gameObject.SetActive(show);
		if (show)
		{
			// Recorded in unscaled time, which keeps advancing regardless of Time.timeScale, for
			// the close delay checked in Update.
			this.m_lastShownTime = Time.unscaledTime;
			AkSoundEngine.PostEvent("pause", base.gameObject);
		}
		else
		{
			AkSoundEngine.PostEvent("unpause", base.gameObject);
		}
		Singleton<AirshipUIManager>.Instance.SuppressUIInput(TargetUI.PauseMenu);
		BehaviourSingleton<StoryPopupManager>.Instance.SuppressInputForFrame();
	}

	/// <summary>
	/// Pause-menu UI input and story popups are suppressed on every frame the screen is up. Select
	/// and Cursor_Select always close it, but Back closes it only with a joystick or custom
	/// controller, and presses are ignored until HasTimePassedUnscaled reports 0.5 s since
	/// m_lastShownTime.
	/// </summary>
	public void Update()
	{
		Singleton<AirshipUIManager>.Instance.SuppressUIInput(TargetUI.PauseMenu);
		BehaviourSingleton<StoryPopupManager>.Instance.SuppressInputForFrame();
		if (this.playerInput.GetButtonDown(RewiredConsts.Action.Select) || (this.playerInput.GetButtonDown(RewiredConsts.Action.Back) && (Singleton<AirshipUIManager>.Instance.GetCurrentControllerType() == ControllerType.Joystick || Singleton<AirshipUIManager>.Instance.GetCurrentControllerType() == ControllerType.Custom)) || this.playerInput.GetButtonDown(RewiredConsts.Action.Cursor_Select))
		{
			if (Slomo.HasTimePassedUnscaled(this.m_lastShownTime, 0.5f))
			{
				this.Show(false);
			}
		}
	}

	private const float WaitOnInputTime = 0.5f;

	private float m_lastShownTime;

	private bool m_lastPausedState;
}
}
