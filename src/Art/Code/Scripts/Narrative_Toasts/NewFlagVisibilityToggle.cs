/*
 * Shows m_objectToShow while TutorialManager reports a new tag for the configured type and id. It
 * is hidden when disabled or when no TutorialManager exists. With the optional button, focusing or
 * selecting it while the tag exists arms a flag. The next focus or select update that no longer
 * meets that condition clears the tag through TutorialManager and refreshes visibility.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
  public class NewFlagVisibilityToggle : UIBehaviour 
  {
    [SerializeField] private TutorialManager.NewItemType m_type;
    [SerializeField] private string m_id;
    [SerializeField] private GameObject m_objectToShow;
    [SerializeField] [Tooltip("If this button becomes focused and then unfocused / selected then unselected, the new tag will clear and update.")]
    private AirshipButton m_optionalButtonToggle;

    private bool isFocused { get; set; }
    private bool isSelected { get; set; }

    protected override void Start() 
    {
      isFocused = false;
      isSelected = false;
      // Flags are reset and the listeners added once, here in Start.
      base.Start();

      if (m_optionalButtonToggle != null)
      {
        m_optionalButtonToggle.onSelectUpdate.AddListener(onSelectedUpdate);
        m_optionalButtonToggle.onFocusUpdate.AddListener(onFocusedUpdate);
      }
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      // Rechecks on every enable, since the tag may have changed while hidden.
      UpdateVisibility();
    }

    protected override void OnDisable()
    {
      m_objectToShow.SetActive(false);
    }

    public void Set(TutorialManager.NewItemType type, string id)
    {
      m_type = type;
      m_id = id;

      UpdateVisibility();

      if (m_optionalButtonToggle != null)
      {
        // The flags copy the button's current state without checking the new tag. So an already
        // focused button clears the new id's tag on its next update where it is unfocused.
        isFocused = m_optionalButtonToggle.IsFocused();
        isSelected = m_optionalButtonToggle.selected;
      }
    }

    public void ClearNewTag()
    {
      // Without a TutorialManager, only the local flags and the visibility reset.
      if (UIBehaviourSingleton<TutorialManager>.Exists)
      {
        UIBehaviourSingleton<TutorialManager>.Instance.ClearNewTag(m_type, m_id);
      }
      isSelected = false;
      isFocused = false;
      UpdateVisibility();
    }

    public void UpdateVisibility()
    {
      bool visible = UIBehaviourSingleton<TutorialManager>.Exists && UIBehaviourSingleton<TutorialManager>.Instance.HasNewTag(m_type, m_id);
      m_objectToShow.SetActive(visible);
    }

    private void onFocusedUpdate()
    {
      // Once armed, a later update clears the tag if the button is no longer focused or the tag is
      // already gone.
      if (m_optionalButtonToggle.IsFocused() && UIBehaviourSingleton<TutorialManager>.Exists && UIBehaviourSingleton<TutorialManager>.Instance.HasNewTag(m_type, m_id))
      {
        isFocused = true;
      }
      else if (isFocused)
      {
        ClearNewTag();
      }
    }

    private void onSelectedUpdate()
    {
      if (m_optionalButtonToggle.selected && UIBehaviourSingleton<TutorialManager>.Exists && UIBehaviourSingleton<TutorialManager>.Instance.HasNewTag(m_type, m_id))
      {
        isSelected = true;
      }
      else if (isSelected)
      {
        ClearNewTag();
      }
    }
  }
}
