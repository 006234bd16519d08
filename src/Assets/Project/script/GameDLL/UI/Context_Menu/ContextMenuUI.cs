/*
 * Builds a popup menu of caption/data choices through a button group, places it under an anchor
 * transform, and reports the picked choice's data to a single callback. Awake adds a Canvas or
 * GraphicRaycaster if the prefab lacks one, enlarges the ClickGuard child, and hides the menu.
 * Callers fill it with AddChoice and open it with a Show overload, which sets the callback. Until
 * Show runs, and after any Reset, selections reach no callback. Picking a choice or clicking the
 * guard invokes the callback, then Reset clears the choices and hides the menu unless
 * resetOnSelect was false.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using BC;

public class ContextMenuUI : UIBehaviour
{
    #region Serializable fields
    [SerializeField]
    private Transform m_anchorToTransform = null;

    [SerializeField]
    private AirshipButtonGroup m_buttonGroup = null;
    #endregion


    #region Public properties
    public Vector2 defaultOffset
    {
        get
        {
            // The Vector3 is converted to a Vector2 on return. The parent-only Show overload uses
            // it as a local position: 80 units right of and 50 units below the parent's origin.
            return new Vector3(80.0f, -50.0f);
        }
    }
    #endregion


    #region Private properties
    Canvas canvas { get; set; }
    GraphicRaycaster raycaster { get; set; }

    List<ContextMenuChoiceUI> choices { get; set; }
    /// <summary>
    /// Returns 0 before Awake has created the list.
    /// </summary>
    public int numChoices { get { return choices != null ? choices.Count : 0; } }

    UnityAction<object> callback { get; set; }
    bool m_resetOnSelect = true;
    #endregion

    #region Public properties
    public RectTransform rectTransform { get; private set; }
    #endregion

    #region Unity events
    protected override void Awake()
    {
        base.Awake();

        // We need to include Canvas and GraphicRaycaster on the prefab
        // but sometimes AddComponent<Canvas>() does not work
        // Not sure why
        canvas = GetComponent<Canvas>();
        if(canvas == null) { canvas = gameObject.AddComponent<Canvas>(); }

        raycaster = GetComponent<GraphicRaycaster>();
        if(raycaster == null) { raycaster = gameObject.AddComponent<GraphicRaycaster>(); }

        // Other component initialization
        choices = new List<ContextMenuChoiceUI>();

        rectTransform = GetComponent<RectTransform>();

        // Setup the ClickGuard to do something meaningful
        // Find the ClickGuard
        // ClickGuard is an invisible UI element that is big
        // enough to cover the entire screen - used to eat up all mouse events /w.o modals or dialog boxes
        GameObject clickGuardGameObject = gameObject.FindChildByName("ClickGuard", true);
        RectTransform clickGuardRectTransform = clickGuardGameObject.GetComponent<RectTransform>();
        // Clicking on ClickGuard is like clicking outside,
        // since it's a click on empty space
        clickGuardRectTransform.localScale = new Vector3(100.0f, 100.0f, 100.0f);

        Clickable clickGuardClickable = clickGuardGameObject.GetComponent<Clickable>();
        clickGuardClickable.onPointerDown.AddListener(OnClickGuardClick);

        // Hide UI
        gameObject.SetActive(false);
    }
    #endregion

    #region Public property setters
    public void Reset()
    {
        choices.Clear();
        m_buttonGroup.Clear();
        callback = null;

        if (gameObject != null)
        {
            gameObject.SetActive(false);
        }
    }

    public AirshipButton AddChoice(string caption, object data)
    {
        AirshipButton btn = m_buttonGroup.AddButton(null);

        if (btn != null)
        {
            ContextMenuChoiceUI choice = btn.gameObject.GetComponent<ContextMenuChoiceUI>();
            choice.caption = caption;
            choice.data = data;
            choices.Add(choice);

            // The lambda captures the choice object and reads its data when the button is
            // selected, so a later change to choice.data is what gets reported.
            btn.onSelected.AddListener(() => { this.OnChoiceSelect(choice.data); });
            // Hovering moves focus to the button, so pointer and focus-based navigation stay on
            // the same choice.
            btn.onHovering.AddListener(() => { btn.TakeFocus(); });
            return btn;
        }

        return null;
    }
    #endregion

    #region UI events
    /// <summary>
    /// Reports an outside click as null data, which the callback cannot tell apart from a choice
    /// added with null data. With no callback set, the menu stays open.
    /// </summary>
    private void OnClickGuardClick()
    {
        if (callback != null)
        {
            callback.Invoke(null);
            if (m_resetOnSelect)
            {
                Reset();
            }
        }
    }

    private void OnChoiceSelect(object data)
    {
        if (callback != null)
        {
            callback.Invoke(data);
            if (m_resetOnSelect)
            {
                Reset();
            }
        }

        // Runs even when no callback is set, so the selected button is cleared in every case.
        m_buttonGroup.DeselectButtons();
    }
    #endregion

    #region Public core mechanics

    public bool IsShown()
    {
return gameObject.activeSelf;

    }

    public void Show(
        GameObject parent,
        Vector3 offset,
        UnityAction<object> callback,
        bool resetOnSelect = true)
    {
        // Show UI
        gameObject.SetActive(true);

        // Reconfigure with new metadata
        this.callback = callback;
        m_resetOnSelect = resetOnSelect;
        // Update wrt. parent
        rectTransform.SetParent(parent.transform, false);
        rectTransform.localPosition = offset;
        rectTransform.SetParent(m_anchorToTransform, true);
        rectTransform.SetAsLastSibling();

        // Reparenting with the world position kept can leave a non-unit local scale, so the scale
        // is reset afterwards.
        rectTransform.localScale =  new Vector3(1.0f, 1.0f, 1.0f);

        TakeFocus();
    }

    public void Show(
        GameObject parent,
        UnityAction<object> callback,
        bool resetOnSelect = true)
    {
        Show(
            parent,
            defaultOffset,
            callback,
            resetOnSelect);
    }

    public void Show(Vector3 position, UnityAction<object> callback, bool resetOnSelect = true)
    {
        // Show UI
        gameObject.SetActive(true);

        // Reconfigure with new metadata
        this.callback = callback;
        m_resetOnSelect = resetOnSelect;

        // This local shadows the property but refers to the same RectTransform.
        var rectTransform = GetComponent<RectTransform>();
        // Here the position is already in world space, so no parent-relative step is needed before
        // moving under the anchor.
        rectTransform.position = position;

        rectTransform.SetParent(m_anchorToTransform, true);
        rectTransform.SetAsLastSibling();

        rectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        TakeFocus();
    }

    public void TakeFocus()
    {
        m_buttonGroup.TakeFocus();
    }
    #endregion
}
