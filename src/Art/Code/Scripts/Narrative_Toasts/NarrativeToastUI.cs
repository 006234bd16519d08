/*
 * Displays one narrative toast through an Animator Show flag, moving from Hidden to Shown to
 * Hiding to Hidden. Show starts a hidden toast at once, or hides a shown one and marks a pending
 * change. Update hides a shown toast after its data's time, counted in unscaled time. FinishHide
 * then either re-shows with the newer data or calls ForceClear, which marks the data Hidden and
 * raises its onHidden event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

namespace BC
{
  public class NarrativeToastUI : UIBehaviour
  {
    private NarrativeToastState m_state = NarrativeToastState.Hidden;
    private float m_lastShownTime;
    private bool m_pendingChange;
    private NarrativeToastData m_data;
    
    private Animator animator 
    {
      get; set;
    }

    private TextMeshProUGUI textField 
    {
      get; set;
    }

    private Image completedIcon 
    {
      get; set;
    } 

    private enum NarrativeToastState
    {
      Shown,
      Hiding,
      Hidden
    }

    protected override void Awake() 
    {
	    base.Awake();
      animator = gameObject.GetComponent<Animator>();
      GameObject temp = MyExtensionMethods.FindChildByName(gameObject, "DescText", true);
      textField = temp.GetComponent<TextMeshProUGUI>();
      temp = MyExtensionMethods.FindChildByName(gameObject, "CompletedIcon", true);
      completedIcon = temp.GetComponent<Image>();
    }

    private void InitShow()
    {
      if (!gameObject.activeSelf)
      {
        gameObject.SetActive(true);
      }

      // The icon shows for INCOMPLETE or COMPLETED, and the animator's Completed integer gets the
      // enum value 0, 1 or 2.
      completedIcon.gameObject.SetActive(m_data.completedAnim > NarrativeToastData.EToastAnim.NONE);
      animator.SetInteger("Completed", (int)m_data.completedAnim);
      m_data.state = NarrativeToastData.EToastState.Shown;
      // Moves the toast to the first sibling slot, so it draws beneath its later siblings.
      transform.SetAsFirstSibling();
      textField.text = m_data.text;
      animator.SetBool("Show", true);
      m_lastShownTime = Time.unscaledTime;
      m_state = NarrativeToastState.Shown;

      AkSoundEngine.PostEvent("event_stinger", gameObject);
      
      m_pendingChange = false;
    }

    public void Hide()
    {
      animator.SetBool("Show", false);
      m_state = NarrativeToastState.Hiding;
    }

    public void ForceClear()
    {
      // Does nothing when already Hidden. onHidden fires while m_data is still set and before this
      // UI's state becomes Hidden.
      if (IsShown())
      {
        m_data.state = NarrativeToastData.EToastState.Hidden;
        m_data.onHidden.Invoke(m_data);
        m_data = null;
        gameObject.SetActive(false);
        m_state = NarrativeToastState.Hidden;
      }
    }

    public void Show(NarrativeToastData data)
    {
      m_data = data;
      // In the Hiding state only m_data is replaced, and FinishHide decides what follows.
      if (m_state == NarrativeToastState.Hidden)
      {
        InitShow();
      }
      else if (m_state == NarrativeToastState.Shown)
      {
        // Must hide, then re-show.
        m_pendingChange = true;
        Hide();
      }
    }

    public bool IsShown()
    {
      return m_state != NarrativeToastState.Hidden;
    }

    private void Update()
    {
      // m_lastShownTime is taken from unscaled time in InitShow, matching this unscaled check.
      if (m_state == NarrativeToastState.Shown && Slomo.HasTimePassedUnscaled(m_lastShownTime, m_data.time))
      {
        Hide();
      }
    }

    private void FinishHide()
    {
      if (m_pendingChange)
      {
        InitShow();
      }
      else
      {
        ForceClear();
      }
    }
  }
}
