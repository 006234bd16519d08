/*
 * One menu slot. It caches its Button and the child Text and Icon, blanks and hides itself on
 * Reset, and shows itself with new content on Set.
 */
using UnityEngine;
using UnityEngine.UI;

public class NPCMenuButton : MonoBehaviour
{
    public NPCMenuButton()
    {
    }


    Button button { get; set; }
    Text text { get; set; }
    Image icon { get; set; }
    public string id { get; set; }

    public Button.ButtonClickedEvent onClick { get { return button.onClick; } }

    void Awake()
    {
        button = GetComponent<Button>();
        text = gameObject.FindChildByName("Text").GetComponent<Text>();
        icon = gameObject.FindChildByName("Icon").GetComponent<Image>();

        Reset();
    }

    public void Reset()
    {
        // The null checks let Reset run before Awake has cached the child components.
        if (text != null) text.text = string.Empty;
        if (icon != null) icon.sprite = null;
        gameObject.SetActive(false);
    }

    public void Set(string msg, Sprite iconSprite, string _id)
    {
        text.text = msg;
        icon.sprite = iconSprite;
        id = _id;
        gameObject.SetActive(true);
    }

}
