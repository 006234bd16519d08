/*
 * Shows and hides a modal pause dialog that pauses play through Slomo while it is open. Start
 * finds the dialog and buttons and wires up Quit and Continue. It also makes the Pause input raise
 * a closePauseMenu event, which this menu handles by hiding itself. Every show or hide calls
 * UpdatePause so the pause follows the dialog's visibility, and Update holds down other input
 * schemes while the dialog is visible.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DungeonPauseMenu : UIBehaviourSingleton<DungeonPauseMenu>
{
    private GameObject dialog;
    private BC.AirshipButtonGroup buttons { get; set; }
    private BC.AirshipButton quitButton { get; set; }
    private BC.AirshipButton continueButton { get; set; }

    public void Toggle()
    {
        // Needs Start to have run first, because dialog is only assigned there.
        ShowMenu(!dialog.activeSelf);
    }

    public void ShowMenu(bool active, bool hideQuit = false)
    {
        dialog.SetActive(active);
        UpdatePause();

        if (active) {
            quitButton.gameObject.SetActive(!hideQuit);

            buttons.DeselectButtons();
            buttons.TakeFocus();
        }
    }

    /// <summary>
    /// Handler for the closePauseMenu event; the event data is ignored.
    /// </summary>
    void ShowMenu(BC.GenericContainer data)
    {
        ShowMenu(false);
    }

    void UpdatePause()
    {
        if (dialog.activeSelf) {
            Slomo.Instance.SetPaused (true);
        }
        else {
            Slomo.Instance.SetPaused (false);
        }
    }

    protected override void Awake()
    {
        RegisterSingletonInstance(this);
    }

    protected override void Start()
    {
        dialog = gameObject.FindChildByName("dialog");
        buttons = gameObject.FindChildByName("Buttons").GetComponent<BC.AirshipButtonGroup>();
        mInstance = this;

        quitButton = gameObject.FindChildByName("Quit").GetComponent<BC.AirshipButton>();
        quitButton.onSelected.AddListener(() => {
            OnQuit();
        });

        continueButton = gameObject.FindChildByName("Continue").GetComponent<BC.AirshipButton>();
        continueButton.onSelected.AddListener(() => {
            OnContinue();
        });

        buttons.AddInputEvent(RewiredConsts.Action.Pause, BC.UIKeyState.Pressed, "closePauseMenu");

        Singleton<BC.SimpleEventSystem>.Instance.RegisterEventListener("closePauseMenu", ShowMenu);
        // Starts hidden without calling UpdatePause, so no unpause is sent at startup.
        dialog.SetActive(false);
    }

    protected override void OnDestroy()
    {
        DeregisterSingletonInstance(this);

        Singleton<BC.SimpleEventSystem>.Instance.DeregisterEventListener("closePauseMenu", ShowMenu);

        base.OnDestroy();
    }

    private void Update()
    {
        if (dialog.activeSelf)
        {
            //when this menu is open, hijack the input
            BC.InputSchemeManager.Instance.SuppressAllSchemesExcept(BC.InputSchemeType.Default, 5);
        }
    }

    void OnQuit()
    {
        // Hides the dialog and unpauses before loading MainMenu; the ShowMenu(false) call repeats
        // the hide and unpause.
        dialog.SetActive(false);
        UpdatePause();
        ShowMenu(false);
        SceneManager.LoadScene("MainMenu");
    }

    void OnContinue()
    {
        dialog.SetActive(false);
        UpdatePause();
    }
}
