/*
 * Switches between the vendor screens and keeps the game paused and game input suppressed while
 * one is open. Requests from ShowVendor or the cancelVendor event only record the next vendor.
 * Update applies that request through the currentVendor setter, which plays the open, switch or
 * close sound, hands the vendor id to the chosen screen, hides the others and toggles the canvas.
 * Vendor screens are indexed by their enum value in an array built in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BC
{
/// <summary>
/// Controller/manager class for various vendors that offer real-time UX interactions + states
/// </summary>
public class VendorsUI : UIBehaviourSingleton<VendorsUI>
{
	/// <summary>
	/// Values double as indices into the vendors array; types with no screen here leave a null
	/// slot.
	/// </summary>
	public enum VendorType
	{
		None							= 0,
		SellDefault						= 1,
		BuyDefault						= 2,
		BuyCollector					= 3,
		CollectorArtifactSell			= 4,
		Crafting						= 5,
		Bestiary						= 6,
		Lore							= 7
	}
	
	VendorType m_currentVendor;

	// A vendor that's currently selling items (or nothing, if the vendor UI is closed entirely)
	public VendorType currentVendor
	{
		get { return m_currentVendor; }
		
		private set
		{
			// Sound and pause run only on a real change, and they compare against the old value
			// before it is stored: None to a vendor plays open, a vendor to None plays close, and
			// vendor to vendor plays switch.
			if( value != currentVendor )
			{
				Singleton<Slomo>.Instance.SetPaused(value != VendorType.None);

				if (value == VendorType.None)
					uiRoot.PlaySound("menu_close");
				else if (currentVendor == VendorType.None)
					uiRoot.PlaySound("menu_open");
				else
					uiRoot.PlaySound("menu_switch");
			}
			
			m_currentVendor = value;
			
			// Runs even when the value is unchanged, so the assignment in Awake hides every screen
			// and disables the canvas.
			foreach( IVendorUI vendor in vendors )
			{
				if (vendor == null)
					continue;
				if( vendor.vendorType == currentVendor )
				{
					// The id is set before the screen becomes visible and takes focus.
					vendor.vendorId = nextVendorId;
					vendor.visible = vendor.vendorType == currentVendor;
					vendor.TakeFocus();
				}
				else
				{
					vendor.visible = vendor.vendorType == currentVendor;
				}
			}
			
			canvas.enabled = uiRoot.enabled = (currentVendor != VendorType.None);
		}
	}
	
	public IVendorUI currentVendorUI
	{
		// Null for None and for types without a screen, which isStatCompareShowing allows for.
		get { return vendors[((int)currentVendor)]; }
	}

	
	public bool isShowing
	{
		// Also true while a requested change waits for the next Update.
		get { return currentVendor != VendorType.None || nextVendor != VendorType.None; }
	}
	
	public bool isStatCompareShowing
	{
		get
		{
			var ui = currentVendorUI;
			return ui != null && ui.isStatCompareShowing;
		}
	}
	
	private IVendorUI[] vendors
	{
		get; set;
	}
	
	private Canvas canvas
	{
		get; set;
	}
	
	private Rewired.Player playerInput
	{
		get; set;
	}
	
	VendorType nextVendor
	{
		get; set;
	}

	public VendorUIGeneral generalVendorUI
	{
		get; private set;
	}
	
	public VendorUISell sellingVendorUI
	{
		get; private set;
	}
	
	public VendorUICollectorBuy collectorVendorUI
	{
		get; private set;
	}
	
	public VendorUICollectorArtifactSell collectorArtifactSellUI
	{
		get; private set;
	}
	
	public ContextMenuUI contextMenu
	{
		get; private set;
	}
		
	public AirshipUIRoot uiRoot
	{
		get; private set;
	}

	public StoryActorRecord.Actor vendorActor
	{
		get; private set;
	}

	private string nextVendorId
	{
		get; set;
	}

	private Transform toastsTransform
	{
		get; set;
	}
	
	
	protected override void Awake()
	{
		base.Awake();
		
		RegisterSingletonInstance(this);
		
		uiRoot = GetComponent<AirshipUIRoot>();
		canvas = GetComponent<Canvas>();
		toastsTransform = gameObject.FindChildByName("ToastsLayoutGroup", true).transform;
		
		generalVendorUI = gameObject.FindChildByName("VendorUIGeneral", true).GetComponent<VendorUIGeneral>();
		sellingVendorUI = gameObject.FindChildByName("VendorUISell", true).GetComponent<VendorUISell>();
		collectorVendorUI = gameObject.FindChildByName("VendorUICollectorBuy", true).GetComponent<VendorUICollectorBuy>();
		collectorArtifactSellUI = gameObject.FindChildByName("VendorUICollectorArtifactSell", true).GetComponent<VendorUICollectorArtifactSell>();

		// Example: eight enum values give eight slots. The selling screen reports SellDefault (1)
		// and lands in slot 1, while slots 0, 5, 6 and 7 stay null.
		var numTypes = Enum.GetValues(typeof(VendorType)).Length;
		vendors = new IVendorUI[numTypes];

		for( int i = 0; i < numTypes; i++ )
		{
			if( (int)generalVendorUI.vendorType == i )
				vendors[i] = generalVendorUI;
			if( (int)sellingVendorUI.vendorType == i )
				vendors[i] = sellingVendorUI;
			if( (int)collectorVendorUI.vendorType == i )
				vendors[i] = collectorVendorUI;
			if( (int)collectorArtifactSellUI.vendorType == i )
				vendors[i] = collectorArtifactSellUI;
		}

		// Must follow the array setup, since the setter walks the vendors array.
		currentVendor = nextVendor = VendorType.None;
	}

	
	protected override void Start()
	{
		base.Start();
		
		playerInput = Rewired.ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
		
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("cancelVendor", OnCancelVendor);
	}

	protected override void OnDestroy()
	{
		UIBehaviourSingleton<VendorsUI>.DeregisterSingletonInstance(this);
		
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("cancelVendor", OnCancelVendor);
		
		base.OnDestroy();
	}

	
	public void ShowVendor(VendorType type, string vendorId, StoryActorRecord.Actor actor=StoryActorRecord.Actor.None)
	{
		nextVendor = type;
		nextVendorId = vendorId;

		vendorActor = actor;
		
		// Toasts move under this canvas's layout group while a vendor is requested; OnCancelVendor
		// puts them back.
		UIBehaviourSingleton<ToastManager>.Instance.SwapToastsParent(toastsTransform);
	}

	public void OnCancelVendor(GenericContainer data = null)
	{
		nextVendor = VendorType.None;
		nextVendorId = null;
		vendorActor = StoryActorRecord.Actor.None;
		
		UIBehaviourSingleton<ToastManager>.Instance.ResetToastsParent();
	}
	
	
	/// <summary>
	/// Unity's update function
	/// </summary>
	private void Update()
	{
		// Debug toggle: opens the wandering merchant's buy screen, or cancels it when that screen
		// is already current.
		if( GameKey.GetDebugButtonDown(playerInput, 74) )
		{
			if (currentVendor != VendorType.BuyDefault)
			{
				// Bring up the wandering merchant
				this.ShowVendor(VendorsUI.VendorType.BuyDefault, "wanderingMerchant");
			}
			else
			{
				OnCancelVendor();
			}
		}

		// Restrict all game inputs while in the vendor UI
		if( currentVendor != VendorType.None )
		{
			// Repeated every frame while a vendor is current, before any pending switch is
			// applied.
			Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept( InputSchemeType.ShopUIController | InputSchemeType.Menu, 3 );
		}

		if( nextVendor != currentVendor )
		{
			currentVendor = nextVendor;
		}
	}


	#region Console Commands
	
	[Tilde.ConsoleCommand("vendortest", "Test for vendor")]
	public static void Command_VendorTest( string[] vals )
	{
		foreach( FighterStats fighter in Singleton<GameState>.Instance.GetPartyHeroes() )
		{
			fighter.AddXP(25000);
			
			// Refresh shop inventories
			Singleton<VendorsManager>.Instance.UpdateAllVendorInventories(1);
			
			// Open a shop with the merchant debug button
			UIBehaviourSingleton<VendorsUI>.Instance.ShowVendor(VendorsUI.VendorType.BuyDefault, "wanderingMerchant");
		}
	}
	
	#endregion
}
}
