/*
 * Choice popup for NPC options, registered as a UI singleton, with a location name and icon
 * heading. Callers stage the heading with SetTextAndIcon, and Show applies it once the base has
 * reached the Shown state. AddOption grows the pool of buttons on demand and wires each new
 * button's hover, focus and select events to the base handlers. While the popup is shown or queued
 * to show, input is narrowed to the Default scheme every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;
using TMPro;
using UnityEngine.SceneManagement;

namespace BC
{
  public class NPCChoicesUI : ChoiceUIBase<NPCChoicesUI> 
  {
    protected string m_nextName;
    protected Sprite m_nextIcon;

    protected TextMeshProUGUI locationName 
    {
      get; set;
    }

    protected Image locationIcon 
    {
      get; set;
    } 

    protected override void Awake() 
    {
      base.Awake();
      
      m_prePopulate = false;
        
      UIBehaviourSingleton<NPCChoicesUI>.RegisterSingletonInstance(this);

      locationName = MyExtensionMethods.FindChildByName(gameObject, "TextMeshPro_LocationName", true).GetComponent<TextMeshProUGUI>();
      locationIcon = MyExtensionMethods.FindChildByName(gameObject, "LocationIcon", true).GetComponent<UnityEngine.UI.Image>();

    }

    protected override void Start() 
    {
      // Assigned before base.Start runs.
      backOutEventName = "onBackOutOfNPCChoices";
      base.Start();
      gameObject.SetActive(false);
    }

    protected override void OnDestroy() 
    {
      UIBehaviourSingleton<NPCChoicesUI>.DeregisterSingletonInstance(this);
      base.OnDestroy();
    }

    public override void Clear() 
    {
      base.Clear();
      m_nextIcon = null;
      m_nextName = null;
    }

    /// <summary>
    /// Only stores the heading. It reaches the widgets at the next Show that ends in the Shown
    /// state.
    /// </summary>
    public void SetTextAndIcon(string text, Sprite icon)
    {
      m_nextName = text;
      m_nextIcon = icon;
    }

    public override ChoiceOptionUI AddOption(string text, Sprite icon, object value, bool showAsDisabled = false)
    {
      // Adds buttons until the pool holds one more than m_currentNumChoices. For example, with 3
      // pooled and 3 in use, one button is added; otherwise existing options are reused.
      while (m_currentNumChoices >= choiceOptionUIs.Count)
      {
        AirshipButton choiceButton = choiceButtonGroup.AddButton(null);
        ChoiceOptionUI choice = choiceButton.GetComponent<ChoiceOptionUI> ();

        // Each lambda captures the choice declared in its own loop iteration, so every button
        // reports its own option.
        choiceButton.onHovering.AddListener(() => 
        { 
          OnChoiceOptionFocused(choice);
        });
        choiceButton.onFocused.AddListener(() => 
        { 
          OnChoiceOptionFocused(choice);
        });
        choiceButton.onSelected.AddListener(() => 
        { 
          OnChoiceOptionSelected(choice);
        });

        choiceOptionUIs.Add(choice);
      }

      // The cast throws if the button's option component is not an NPCChoiceUI.
      NPCChoiceUI npcChoiceUI = (NPCChoiceUI)(base.AddOption(text, icon, value, showAsDisabled));

      return npcChoiceUI;
    }

    private void CheckSuppressInput()
    {
      // Called from Show and every Update, so the suppression lasts while the popup is shown or
      // waiting to show.
      if (m_state == ChoicePopupState.Shown || m_showOnNextHidden)
      {
        Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 3);
      }
    }

    public override void Show() 
    {
      base.Show();
      
      // If the base did not reach Shown, the staged heading is kept for a later Show.
      if (m_state == ChoicePopupState.Shown)
      {
        locationIcon.sprite = m_nextIcon;
        locationName.text = m_nextName;
        m_nextIcon = null;
        m_nextName = null;
      }
      
      CheckSuppressInput();      
    }
    
    protected override void Update()
    {
      base.Update();
      
      if (m_quitting)
      {
        Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
      }
      
      CheckSuppressInput();
    }
  }
}
