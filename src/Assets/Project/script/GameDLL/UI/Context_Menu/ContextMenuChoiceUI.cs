using UnityEngine;
using UnityEngine.EventSystems;
using BC;

// This controls the behavior on each of the choice buttons
// on context menu
public class ContextMenuChoiceUI : UIBehaviour
{
    TMPro.TextMeshProUGUI text { get; set; }
    public string caption { get; set; }
    public object data { get; set; }

    // This is public because we want to connect
    // an onSubmit event to this button
    public AirshipButton button { get; private set; }


    #region Unity events
    protected override void Awake()
    {
        // Find UI element that needs to be updated
        // This can be done in Awake because
        // the caption should already been
        // set at this point
        text = MyExtensionMethods.FindChildByName(
            gameObject, "Text", true).GetComponent<TMPro.TextMeshProUGUI>();
        // The context menu subscribes to this button's selection and hover events.
        button = GetComponent<AirshipButton>();
    }

    protected override void Start()
    {
        base.Start();

        // The caption is copied once, in Start, so a caption set on the same frame the button is
        // created still shows. Later changes to caption are not displayed.
        text.text = this.caption;
    }
    #endregion
}
