/*
 * Runs a menu of pre-placed child buttons that callers fill with text, an icon and an id. Awake
 * collects the children named "NPCMenuButton 1", "NPCMenuButton 2" and so on until a number is
 * missing, hooks up their clicks and hides them. Callers add entries with AddButton and then call
 * Show. A click stores the button's id in idClicked, hides the menu (which clears every button)
 * and then raises onClick.
 */
using System.Collections.Generic;
using BC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NPCMenu : MonoBehaviour
{
    public NPCMenu()
    {
    }

    List<NPCMenuButton> buttons { get; set; }
    int nextButton { get; set; }
    public string idClicked { get; private set; }
    public UnityEvent onClick { get; private set; }

    void Awake()
    {
        onClick = new UnityEvent();
        buttons = new List<NPCMenuButton>();
        int i = 1;
        // Numbering must run without gaps from 1: the first missing number ends the search, so any
        // higher-numbered buttons are ignored.
        while (true)
        {
            string name = string.Format("NPCMenuButton {0}", i++);
            var go = gameObject.FindChildByName(name);

            if (go == null) break;

            var btn = go.GetComponent<NPCMenuButton>();

            // btn is declared fresh on each pass, so each listener reports its own button.
            btn.onClick.AddListener(() =>
            {
                OnClick(btn);
            });

            buttons.Add(btn);
            btn.Reset();

            if (Singleton<GlobalVars>.Instance.logStoryPopups) Debug.LogFormat("NPCMenu.Awake: added button #{0}", buttons.Count - 1);
        }

        nextButton = 0;

        if (Singleton<GlobalVars>.Instance.logStoryPopups) Debug.LogFormat("NPCMenu.Awake: {0} buttons", buttons.Count);
    }

    void OnDestroy()
    {
        foreach (var b in buttons)
        {
            b.onClick.RemoveAllListeners();
        }
    }

    void OnClick(NPCMenuButton btn)
    {
        // idClicked is set before the event fires so that listeners can read it.
        idClicked = btn.id;
        Hide();

        onClick.Invoke();
    }

    void ResetButtons()
    {
        // Skips the reset when no button has been filled since the last reset.
        if (nextButton > 0)
        {
            if (Singleton<GlobalVars>.Instance.logStoryPopups) Debug.Log("NPCMenu.ResetButtons");
            nextButton = 0;
            foreach (var b in buttons)
            {
                b.Reset();
            }
        }

    }

    public void AddButton(string msg, Sprite iconSprite, string id)
    {
        // Entries beyond the number of found buttons are dropped without notice.
        if (nextButton < buttons.Count)
        {
            if (Singleton<GlobalVars>.Instance.logStoryPopups) Debug.LogFormat("NPCMenu.AddButton: {0}: '{1}'", id, msg);
            buttons[nextButton++].Set(msg, iconSprite, id);
        }
    }

    public void Show()
    {
        if (!gameObject.activeSelf)
        {
            if (Singleton<GlobalVars>.Instance.logStoryPopups) Debug.LogFormat("NPCMenu.Show()");
            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            if (Singleton<GlobalVars>.Instance.logStoryPopups) Debug.LogFormat("NPCMenu.Hide()");
            ResetButtons();
            gameObject.SetActive(false);
        }
    }
}
