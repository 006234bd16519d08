/*
 * Registers two console commands that mark lore as obtained without showing toasts: one walks
 * every lore record, the other unlocks the single record whose id is given as the first argument.
 */
using UnityEngine;
using Tilde;

namespace BC
{
    public class LoreConsoleCommands
    {

        [ConsoleCommand("unlock_all_lore", "Unlocks all lore/lore chains in game")]
        public static void Command_UnlockAllLore(string[] vals)
        {
            foreach(LoreRecord record in LoreRecord.All)
            {
                LoreManager.Instance.AddObtainedLore(record, showToast: false);
            }
        }

        [ConsoleCommand("unlock_lore_piece", "Unlocks lore piece")]
        public static void Command_AddLorePiece(string[] vals)
        {
            if(vals.Length > 0)
            {
                LoreRecord record = LoreRecord.Find(vals[0]);
                if(record != null)
                {
                    LoreManager.Instance.AddObtainedLore(record, showToast: false);
                }
                else
                {
                    Debug.LogFormat("No LoreRecord found with id {0}", vals[0]);
                }
            }
            else
            {
                // With no argument, only an empty line is logged and nothing is unlocked.
                Debug.Log(string.Empty);
            }
        }
    }
}
