/*
 * Shows the input prompt art for one action and axis, using child objects named Prompt_Base,
 * Prompt_Overlay and Prompt_Label that are found in Awake. A change of action, a
 * playerInputChanged event or a flip of the global prompt-disable flag marks it dirty, and
 * LateUpdate redraws while it is dirty. A redraw attempted before the application finishes init or
 * before AirshipUIManager exists fails and stays dirty, so it is retried the next frame. Each part
 * is hidden when there is nothing to show for it.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

using Rewired;

using TMPro;


namespace BC
{
[AddComponentMenu("Airship/AirshipUIControlArtToggle")]
public class AirshipUIControlArtToggle : UnityEngine.EventSystems.UIBehaviour
{
	[SerializeField][ActionIdProperty(typeof(RewiredConsts.Action))]
	private int 				m_actionId;
	[SerializeField]
	private Pole 				m_axis;
	
	/// <summary>
	/// Inverse of GlobalVars.disableInputPrompts as last seen. It starts true, so the first
	/// LateUpdate with prompts disabled flips it.
	/// </summary>
	private bool				m_enabled = true;


	//========================================================================================
	//	Properties
	private Image 			overlayImage { get; set; }
	private Image 			baseImage { get; set; }
	private TextMeshProUGUI textLabel { get; set; }
	private bool			isDirty { get; set; }

	public int actionId 
	{ 
		get { return m_actionId; } 
	}

	// Core
	//====================================

	protected override void Awake()
	{
		base.Awake();
		
		// Get References
		GameObject l_gobj = gameObject.FindChildByName( "Prompt_Base" );
		if( l_gobj != null ) 
		{	
			baseImage = l_gobj.GetComponent<Image>();
		}
		
		l_gobj = gameObject.FindChildByName( "Prompt_Overlay" );
		if( l_gobj != null )
		{
			overlayImage = l_gobj.GetComponent<Image>();
		}
		
		l_gobj = gameObject.FindChildByName( "Prompt_Label" );
		if( l_gobj != null )
		{
			textLabel = l_gobj.GetComponent<TextMeshProUGUI>();
		}
		
		
		// Set initial values

		isDirty = true;
		
	}

	protected override void Start()
	{
		base.Start();
		
		SimpleEventSystem.Instance.RegisterEventListener("playerInputChanged", OnPlayerInputChanged );
	}


	protected override void OnDestroy()
	{
		SimpleEventSystem.Instance.DeregisterEventListener("playerInputChanged", OnPlayerInputChanged );
	}
	
	
	public void Set(int actionId)
	{
		m_actionId = actionId;
		isDirty = true;
	}
	

	//====================================
	//	Actions
	
	private void OnPlayerInputChanged( GenericContainer data )
	{
		isDirty = true;
	}

	// Setting values
	//====================================
	
	void LateUpdate()
	{
		// Equal values mean the cached state is stale: with the flag true while m_enabled is true,
		// m_enabled becomes false and a redraw is queued.
		if( GlobalVars.Instance.disableInputPrompts == m_enabled )
		{
			m_enabled = !GlobalVars.Instance.disableInputPrompts;
			isDirty = true;
		}

	    if( isDirty ) 
		{
			// Stays dirty whenever UpdateVisual could not run yet.
			isDirty = !UpdateVisual();
		}		
	}
	
	
	private bool UpdateVisual()
	{
		if( !BattleChasersApplication.Instance.initComplete || 
			!AirshipUIManager.Exists )
		{
			return false;
		}

		Sprite newBaseArt = null;
		Sprite newOverlaySprite = null;
		string newText = null;
		// When prompts are disabled, no art record exists or hideUI is set, all three values stay
		// null and every part is hidden below.
		if( m_enabled ) 
		{
			UIArtRecord artRecord = AirshipUIManager.Instance.GetArtRecordForAction( m_actionId, m_axis );
			
			
			if( artRecord != null &&
				!GlobalVars.Instance.hideUI )
			{
				newBaseArt = (Sprite)artRecord.baseArt;
				newOverlaySprite = (Sprite)artRecord.overlayArt;

				// We didn't use ?? because unity wasn't using == to find a null value in either path (?? != null)
				if( !String.IsNullOrEmpty(artRecord.locText) )
				{
					// A localization key takes priority over literal text, and when both are empty
					// the label is hidden.
					newText = Localization.Instance.Get(artRecord.locText);
				}
				else if( !String.IsNullOrEmpty(artRecord.text) )
				{
					newText = artRecord.text;
				}
			}
		}

		// Base Image
		if( baseImage != null )
		{
			if( newBaseArt != null )
			{
				baseImage.gameObject.SetActive(true);
				baseImage.sprite = newBaseArt;
			}
			else 
			{
				baseImage.gameObject.SetActive(false);
			}
		}

		// Overlay Image
		if( overlayImage != null )
		{
			if( newOverlaySprite != null )
			{
				overlayImage.gameObject.SetActive(true);
				overlayImage.sprite = newOverlaySprite;
			}
			else
			{
				overlayImage.gameObject.SetActive(false);
			}
		}
		
		// Text Label
		if( textLabel != null )
		{
			if( !string.IsNullOrEmpty(newText) )
			{
				textLabel.gameObject.SetActive(true);
				textLabel.text = newText;
			}
			else
			{
				textLabel.gameObject.SetActive(false);
			}
		}

		return true;
	}
}

} // BC
