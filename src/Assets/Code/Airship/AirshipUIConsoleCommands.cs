/*
 * Provides two developer console commands for the airship UI. The first builds a multi-line report
 * of the manager's current focus and hover and of every registered UI root, then writes it to the
 * Unity log in one Debug.Log call. The second asks the manager to rebroadcast its input-changed
 * event so that control art is redrawn.
 */
using UnityEngine;
using Tilde;

namespace BC
{
    public class AirshipUIConsoleCommands
    {
        [ConsoleCommand("debug_airship_ui", "Print out current focus, all UI root layers currently active and their last focused element" )]
        public static void Command_DebugAirshipUI( string[] vals )
        {
            string log = "AIRSHIP UI STATE\n";

            string currentFocusName = Singleton<AirshipUIManager>.Instance.GetCurrentFocus() != null ? Singleton<AirshipUIManager>.Instance.GetCurrentFocus().gameObject.name : "NONE";
            string currentHoverName = Singleton<AirshipUIManager>.Instance.GetCurrentHover() != null ? Singleton<AirshipUIManager>.Instance.GetCurrentHover().gameObject.name : "NONE";

            log += "   Current Focus: " + currentFocusName + "\n";
            log += "   Current Hover: " + currentHoverName + "\n";

            log += "    ROOTS:\n";

            // Roots appear in registration order. IN FOCUS marks a root whose remembered last
            // focus is the manager's current focus. The element is shown through GetPath, while
            // the top lines use the plain object name.
            foreach ( AirshipUIRoot root in Singleton<AirshipUIManager>.Instance.GetUIRoots() )
            {
                string lastFocusName = root.GetLastFocus() != null ? root.GetLastFocus().gameObject.GetPath() : "NONE";
                string isInFocus = root.ContainsCurrentFocus() ? " - IN FOCUS" : string.Empty;
                log += "     " + root.gameObject.GetPath() + isInFocus + " - Focus Element: " + lastFocusName + "\n";
            }

            log += "----";
            Debug.Log( log );
        }

        [ConsoleCommand("control_art_refresh", "Refreshes all control art")]
        public static void Command_ForceControlArtRefresh( string[] vals )
        {
            Singleton<AirshipUIManager>.Instance.ForceRefreshContolArtType();
        }
    }
}
