/*
 * Registers a console command that applies a default-constructed GraphicsSettings; the command's
 * arguments are ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
    public class GraphicsConsoleCommands
    {
        [Tilde.ConsoleCommand("clear_graphics_settings", "Clears all graphics settings from playerprefs.")]
        public static void Command_ClearGraphics(string[] vals)
        {
            GraphicsSettings.SwitchToSettings(new GraphicsSettings());
        }
    }
}
