/*
 * Tracks unlockable progression, storing each record's state as a save flag in GameState under
 * "ProgressionRecord:" plus its id. OnCreationComplete registers each record in two static
 * lookups, one keyed by book page and one indexed by burst level. The static helpers answer
 * queries through those lookups or through Find by id. Unlock sets the flag, and only on a first
 * unlock adds a new book-page tag and raises an event. Debug settings in GlobalVars can override
 * several of the answers.
 */
using System.Collections.Generic;
using Tilde;

namespace BC
{
    public class ProgressionRecord : BaseRecord<ProgressionRecord>
    {
        /// <summary>
        /// Filled as records are created. The first record for a page wins, and the Unlocked page
        /// is never registered.
        /// </summary>
        public static Dictionary<BigBookUI.Page, ProgressionRecord> bookProgressRecords { get; private set; }
        /// <summary>
        /// Indexed by burstLevel with room for indices 0 to 3; only records with burstLevel above 0
        /// are stored, so slot 0 stays empty.
        /// </summary>
        public static ProgressionRecord[] burstLevelRecords { get; private set; }

        public BigBookUI.Page bookPage;

        public int burstLevel;

        /// <summary>
        /// Example: id "x" gives the flag "ProgressionRecord:x".
        /// </summary>
        public string saveFlag { get { return "ProgressionRecord:" + id; } }

        public override void OnCreationComplete()
        {
            // The static tables are created lazily by whichever record finishes creation first and
            // are then shared by all records.
            if(bookProgressRecords == null)
                bookProgressRecords = new Dictionary<BigBookUI.Page, ProgressionRecord>();

            if(burstLevelRecords == null)
                burstLevelRecords = new ProgressionRecord[4]; //do not want to use actual 'Enum.Count' because of 'unlocked' enum value

            base.OnCreationComplete();
            // Later records with the same page are ignored, so lookups always return the first one
            // created.
            if(bookPage != BigBookUI.Page.Unlocked && !bookProgressRecords.ContainsKey(bookPage))
                bookProgressRecords.Add(bookPage, this);

            // A record with burstLevel 0 is not registered in the burst table.
            if(burstLevel > 0)
                burstLevelRecords[burstLevel] = this;
        }

        /// <summary>
        /// Returns true only when the record was locked before this call. The flag is written
        /// whenever GameState exists, even if the record was already unlocked.
        /// </summary>
        public bool Unlock()
        {
            bool wasAlreadyUnlocked = IsUnlocked();

            // Without a GameState, nothing is saved, but the first-unlock tag and event below
            // still run.
            if(Singleton<GameState>.Exists)
                Singleton<GameState>.Instance.SetFlag(saveFlag, 1);

            if(!wasAlreadyUnlocked)
            {
                if(bookPage != BigBookUI.Page.Unlocked)
                {
                    TutorialManager inst = UIBehaviourSingleton<TutorialManager>.Instance;
                    inst.AddNewTag(TutorialManager.NewItemType.BookPage, bookPage.ToString());
                }

                Singleton<SimpleEventSystem>.Instance.NotifyEvent("progressionRecordUnlocked");
            }

            // When debug settings already report the record as unlocked, this returns false and
            // skips the tag and event.
            return !wasAlreadyUnlocked;
        }

        public bool IsUnlocked()
        {
            // Debug override: a limit of 2 makes every record with burst level 1 or 2 report
            // unlocked without its flag.
            if(burstLevel != 0 && Singleton<GlobalVars>.Instance.debugHeroLimitSegments >= burstLevel)
                return true;

            // Outside the debug override, the saved flag decides, and with no GameState the record
            // counts as locked.
            if(Singleton<GameState>.Exists)
                return Singleton<GameState>.Instance.GetFlag(saveFlag) > 0;
            return false;
        }

        /// <summary>
        /// The result says whether the id exists, not whether the unlock was new.
        /// </summary>
        public static bool UnlockRecord(string id)
        {
            ProgressionRecord prog = Find(id);
            if (prog != null)
            {
                prog.Unlock();
                return true;
            }
            return false;
        }

        public static bool IsUnlocked(string id)
        {
            ProgressionRecord prog = Find(id);
            return prog != null && prog.IsUnlocked();
        }

        /// <summary>
        /// Pages without a record are ignored, and bookPageUnlocked fires only on a new unlock.
        /// </summary>
        public static void UnlockBookPage(BigBookUI.Page page)
        {
            if (bookProgressRecords.ContainsKey(page))
            {
                if (bookProgressRecords[page].Unlock())
                {
                    Singleton<SimpleEventSystem>.Instance.NotifyEvent("bookPageUnlocked");
                }
            }

        }

        public static bool IsBookPageUnlocked(BigBookUI.Page page)
        {   
            // Checked before allBookUnlocked, so disabling fishing hides that page even when the
            // whole book is unlocked.
            if(!Singleton<GlobalVars>.Instance.fishingEnabled && page == BigBookUI.Page.Fishing)
                return false;
            if (Singleton<GlobalVars>.Instance.allBookUnlocked)
            {
                return true;
            }
            if (bookProgressRecords.ContainsKey(page))
            {
                return bookProgressRecords[page].IsUnlocked();
            }

            // Pages with no progression record count as always unlocked.
            return true;
        }

        // Returns the highest level Burst unlocked
        // 0 = base Pawn / no limit
        // 1 = first set of keys unlocked
        // 2 = second set
        // 3 = third set
        public static int GetBurstLevelsUnlocked()
        {
            // A positive debug limit is returned as is, without looking at saved flags.
            if (Singleton<GlobalVars>.Instance.debugHeroLimitSegments > 0)
                return Singleton<GlobalVars>.Instance.debugHeroLimitSegments;

            // Scans from the top level down and returns the first unlocked one. If levels 1 and 3
            // are unlocked, the result is 3.
            for(int i = burstLevelRecords.Length-1; i >= 0; --i)
            {
                if(burstLevelRecords[i] != null && burstLevelRecords[i].IsUnlocked())
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// The base slot is always counted, and each of the three ids adds one, giving 1 to 4;
        /// unknown ids count as locked.
        /// </summary>
        public static int GetFlaskSlotsUnlocked()
        {
            int ret = 1; //always have at least 1 flask slot
            if (IsUnlocked("flaskSlot2"))
                ret++;
            if (IsUnlocked("flaskSlot3"))
                ret++;
            if (IsUnlocked("flaskSlot4"))
                ret++;

            return ret;
        }

        #region Tilde Commands
        /// <summary>
        /// Console command that unlocks the record named by the first argument and logs an error
        /// when the argument is missing or no record matches.
        /// </summary>
        [ConsoleCommand("unlock_progression", "Usage: unlock_progression [recordId]")]
        public static void Command_UnlockProgression(string[] vals)
        {
            if(vals.Length > 0)
            {
                if(!UnlockRecord(vals[0]))
                    UnityEngine.Debug.LogError("No Progression Record with the id " + vals[0] + " was found!");
            }
            else
            {
                UnityEngine.Debug.LogError("No Progression Record id supplied!");
            }
                
        }
        #endregion
    }
}
