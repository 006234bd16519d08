/*
 * Binds the shared options menu to the main menu. Setting the state first moves MainMenu to the
 * matching options screen, then passes the value to the base OptionsMenu state. States without a
 * case here reach only the base setter. Awake also clears the inherited m_disableOnChange flag.
 */
using Pathfinding;

namespace BC
{
    public class MainMenuOptions : OptionsMenu
    {
        protected override OptionsMenu.OptionsMenuState state
        {
            set
            {
                // Each options tab maps to the MainMenu state with the matching name; for example,
                // Audio goes to OptionsAudio.
                switch (value)
                {
                    case OptionsMenuState.Main:
                        UIBehaviourSingleton<MainMenu>.Instance.GoState(MainMenu.MainMenuState.Options);
                        break;
                    case OptionsMenuState.Audio:
                        UIBehaviourSingleton<MainMenu>.Instance.GoState(MainMenu.MainMenuState.OptionsAudio);
                        break;
                    case OptionsMenuState.Game:
                        UIBehaviourSingleton<MainMenu>.Instance.GoState(MainMenu.MainMenuState.OptionsGame);
                        break;
                    case OptionsMenuState.Graphics:
                        UIBehaviourSingleton<MainMenu>.Instance.GoState(MainMenu.MainMenuState.OptionsGraphics);
                        break;
                    case OptionsMenuState.Video:
                        UIBehaviourSingleton<MainMenu>.Instance.GoState(MainMenu.MainMenuState.OptionsVideo);
                        break;
                    case OptionsMenuState.Language:
                        UIBehaviourSingleton<MainMenu>.Instance.GoState(MainMenu.MainMenuState.OptionsLanguage);
                        break;
                    case OptionsMenuState.Controls:
                        UIBehaviourSingleton<MainMenu>.Instance.GoState(MainMenu.MainMenuState.OptionsControls);
                        break;
                }
                // Runs after GoState, so MainMenu has already switched screens before the base
                // class records the new state.
                base.state = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Certain tabs may send the UI to other menus and disable this.
            m_disableOnChange = false;
        }
    }
}
