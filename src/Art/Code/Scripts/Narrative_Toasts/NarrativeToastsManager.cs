/*
 * Queues narrative and objective toasts and shows them one at a time in the first NarrativeToastUI
 * child. A fixed pool of eleven NarrativeToastData objects is reused round-robin. Each Show call
 * fills the next slot, marks it Pending, enqueues it and activates this object so Update runs.
 * Update dequeues while nothing is showing and subscribes OnToastHidden. That handler releases the
 * one-at-a-time gate and deactivates the container once the queue is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;

namespace BC
{
  public class NarrativeToastsManager : UIBehaviourSingleton<NarrativeToastsManager> 
  {
    [SerializeField] private Sprite m_completedSprite {get; set;}
    [SerializeField] private Sprite m_uncompletedSprite {get; set;}
    private List<NarrativeToastData> toastData {get; set;}
    private Queue<NarrativeToastData> pendingShowToastData {get; set;}
    private List<NarrativeToastUI> toastUIs {get; set;}
    /// <summary>
    /// Gate that keeps a single toast on screen. Update sets it and OnToastHidden clears it.
    /// </summary>
    private bool m_showing;

    /// <summary>
    /// Next pool slot to fill; it wraps to 0 after the last slot.
    /// </summary>
    private int m_nextToastIndex;

    protected override void Awake() 
    {
      base.Awake();
      
      UIBehaviourSingleton<NarrativeToastsManager>.RegisterSingletonInstance(this);
      
      toastUIs = new List<NarrativeToastUI>();
      toastData = new List<NarrativeToastData>();
      pendingShowToastData = new Queue<NarrativeToastData>();
      
      // Find the toasts already created. This is safe for prefab changes.
      int i = 1;
      // Collects children named NarrativeToast 1, NarrativeToast 2 and so on, stopping at the
      // first missing number.
      while (true)
      {
        GameObject toastGameObject = MyExtensionMethods.FindChildByName(gameObject, string.Format("NarrativeToast {0}", i++), true);
        if (toastGameObject == null)
        {
          break;
        }
        
        NarrativeToastUI ui = toastGameObject.GetComponent<NarrativeToastUI>();
        toastUIs.Add(ui);
        ui.gameObject.SetActive(false);
      }
      int num = 0;
      // The post-increment with <= runs for num 0 through 10, so the pool holds 11 entries.
      while (num++ <= 10)
      {
        toastData.Add(new NarrativeToastData());
      }
      
      NarrativeToastsManager nVar = UIBehaviourSingleton<NarrativeToastsManager>.Instance;
      // Starts hidden; the Show methods reactivate it.
      gameObject.SetActive(false);
    }

    protected override void OnDisable() 
    {
      base.OnDisable();
      // Clears any toast still on screen when the container is hidden.
      foreach (NarrativeToastUI ui in toastUIs)
      {
        ui.ForceClear();
      }
    }

    protected override void OnDestroy() 
    {
      UIBehaviourSingleton<NarrativeToastsManager>.DeregisterSingletonInstance(this);
      base.OnDestroy();
    }

    public bool IsShown()
    {
      foreach (NarrativeToastUI ui in toastUIs)
      {
        if (ui.IsShown())
        {
          return true;
        }
      }
      return false;
    }

    private void OnToastHidden(NarrativeToastData data)
    {
      // Unsubscribes so the pooled data does not gather a second listener when it is reused.
      data.onHidden.RemoveListener(OnToastHidden);
      m_showing = false;
      // Queued toasts keep the container active so Update can show them.
      if (pendingShowToastData.Count == 0)
      {
        // We can probably hide our ui manager container now.
        gameObject.SetActive(false);
      }
    }

    public NarrativeToastData ShowNarrativeToast(string text, float timeToShow)
    {
      // Assume if one with the same text is still shown, this is a double show.
      // Return the existing one.
      for (int i = 0; i < m_nextToastIndex; i++)
      {
        // A matching text that is not Hidden returns the existing record instead of queueing a
        // copy. Only slots below m_nextToastIndex are checked, e.g. slots 0 to 2 after three
        // toasts.
        if (toastData[i].text == text
            && toastData[i].state != NarrativeToastData.EToastState.Hidden)
        {
          return toastData[i];
        }
      }
      
      // The slot is refilled and the index advanced. For example, filling slot 10 makes the index
      // 11, which wraps to 0 below.
      NarrativeToastData data = toastData[m_nextToastIndex++];
      data.Show(text, timeToShow);
      data.state = NarrativeToastData.EToastState.Pending;
      pendingShowToastData.Enqueue(data);
      if (m_nextToastIndex >= toastData.Count)
      {
        m_nextToastIndex = 0;
      }

      gameObject.SetActive(true);
      return data;
    }

    public NarrativeToastData ShowObjectiveToast(string text, ObjectiveRecord.State state)
    {
      NarrativeToastData.EToastAnim anim = NarrativeToastData.EToastAnim.NONE;
      // Any other state leaves NONE.
      switch(state)
      {
        case ObjectiveRecord.State.Active:
          anim = NarrativeToastData.EToastAnim.INCOMPLETE;
          break;
        case ObjectiveRecord.State.Complete:
          anim = NarrativeToastData.EToastAnim.COMPLETED;
          break;
      }

      // Assume if one with the same text is still shown, this is a double show.
      // Return the existing one.
      for (int i = 0; i < m_nextToastIndex; i++)
      {
        if (toastData[i].text == text
            && toastData[i].state != NarrativeToastData.EToastState.Hidden)
        {
          return toastData[i];
        }
      }

      NarrativeToastData data = toastData[m_nextToastIndex++];
      if (state != ObjectiveRecord.State.AwaitingCompletion)
      {
        // Objective toasts always last 4.5 seconds.
        data.Show(text, 4.5f, anim);
      }
      else
      {
        // AwaitingCompletion undoes the index advance and queues nothing. For example, an index of
        // 4 goes to 5 and back to 4.
        m_nextToastIndex--;
        return null;
      }
      data.state = NarrativeToastData.EToastState.Pending;
      pendingShowToastData.Enqueue(data);
      if (m_nextToastIndex >= toastData.Count)
      {
        m_nextToastIndex = 0;
      }

      gameObject.SetActive(true);
      return data;
    }

    public void Update()
    {
      if (!m_showing && pendingShowToastData.Count > 0)
      {
        NarrativeToastData data = pendingShowToastData.Dequeue();
        // Only the first UI is used here.
        NarrativeToastUI ui = toastUIs[0];
        // Subscribed before Show so this toast's hide reaches OnToastHidden.
        data.onHidden.AddListener(OnToastHidden);
        ui.Show(data);
        m_showing = true;
      }
    }
  }

  public class NarrativeToastHiddenEvent : UnityEngine.Events.UnityEvent<NarrativeToastData> 
  {
  }

  /// <summary>
  /// Reusable toast record. Show only fills its fields; the manager sets its state to Pending, and
  /// the UI sets it to Shown and Hidden.
  /// </summary>
  public class NarrativeToastData
  {
    public string text;
    public float time;
    public EToastAnim completedAnim = EToastAnim.NONE;
    public EToastState state = EToastState.Hidden;
    public NarrativeToastHiddenEvent onHidden = new NarrativeToastHiddenEvent();

    public enum EToastAnim
    {
      NONE,
      INCOMPLETE,
      COMPLETED
    }

    public enum EToastState 
    {
        Hidden,
        Pending,
        Shown,
    }

    public void Show(string text, float time, EToastAnim anim = EToastAnim.NONE)
    {
      this.text = text;
      this.time = time;
      this.completedAnim = anim;
    }
  }
}
