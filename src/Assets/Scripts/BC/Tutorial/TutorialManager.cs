/*
 * Runs scripted tutorials and keeps "new" markers on UI items. Pending tutorial records stay
 * sorted by trigger priority. Game events from SimpleEventSystem pick the first pending record
 * whose trigger matches and whose condition holds, and PlayTutorial instantiates its PlayMaker FSM
 * under this object. Update checks that FSM each frame: it finishes the tutorial when the FSM
 * ends, drops it when the game mode changes, and hides the manager once no tutorial or popup
 * remains. The marker table and the pending list are rebuilt by Reset and saved and restored
 * through Write and Read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    /// <summary>
    /// Registers itself as the singleton instance in Awake and deregisters in OnDestroy. It holds
    /// the only references to the pending list, the running tutorial and the popups.
    /// </summary>
    public class TutorialManager : UIBehaviourSingleton<TutorialManager>, ISaveState
    {
        #region Classes
        public enum TutorialPopupType
        {
            Mid
        }

        public enum NewItemType
        {
            Item,
            BookPage,
            BookSection,
            Perk,
            CombatAbility,
            DungeonAbility,
            Recipe
        }
        #endregion

        #region Constants and Static Variables
        private enum TutorialState
        {
            Hidden,
            Shown
        }
        #endregion

        #region Variables
        private bool m_currentTutorial = false;

        private TutorialState m_state;

        [SerializeField]
        private TutorialPopup m_midPopup;
        #endregion

        #region Properties
        /// <summary>
        /// Setting the state also toggles this GameObject. Hidden deactivates it, so Unity stops
        /// calling Update until something shows it again, and Shown activates it.
        /// </summary>
        private TutorialState state
        {
            get { return m_state; }

            set
            {
                m_state = value;
                gameObject.SetActive(IsShown());
            }
        }

        /// <summary>
        /// Ids that carry a "new" marker, per item type. Awake, Reset and Read each make sure every
        /// NewItemType key exists, and the tag methods rely on that because they index the
        /// dictionary directly.
        /// </summary>
        private Dictionary<NewItemType, List<string>> newItems { get; set; }

        private List<TutorialPopup> popups { get; set; }

        private Animator animator { get; set; }

        private Canvas canvas { get; set; }


        /// <summary>
        /// Tutorials not yet finished, re-sorted by ascending triggerPriority after adds and loads.
        /// Each entry added through AddTutorial, Reset or Read takes one AddRef on its fsmPrefab,
        /// and ClearTutorials and RemoveTutorial give it back with Release.
        /// </summary>
        private List<TutorialRecord> pendingTutorials { get; set; }

        /// <summary>
        /// The running tutorial and the FSM instance built from it. Both are null when no tutorial
        /// runs, and Update and TerminateTutorialEarly clear them together.
        /// </summary>
        private TutorialRecord currentTutorial { get; set; }

        private PlayMakerFSM currentTutorialFsm { get; set; }

        /// <summary>
        /// The game mode captured when the tutorial started. Update compares it each frame to end
        /// the tutorial on a mode change.
        /// </summary>
        private GameState.CurrentGameMode currentTutorialGameMode { get; set; }
        #endregion

        #region Unity Calls

        protected override void Awake()
        {
            base.Awake();

            // The popup starts inactive so PopupsShown stays false until ShowTutorialPopup opens
            // it.
            m_midPopup.gameObject.SetActive(false);

            // Every popup the manager controls. PopupsShown and HideTutorialPopups scan this list,
            // so a new popup type must be added here too.
            popups = new List<TutorialPopup>();
            popups.Add(m_midPopup);

            RegisterSingletonInstance(this);
            canvas = GetComponent<Canvas>();

            pendingTutorials = new List<TutorialRecord>();
            currentTutorial = null;
            currentTutorialGameMode = GameState.CurrentGameMode.None;

            newItems = new Dictionary<NewItemType, List<string>>();
            // Gives every enum value an empty list up front, so a lookup on any type never misses.
            foreach (NewItemType type in System.Enum.GetValues(typeof(NewItemType)))
            {
                newItems.Add(type, new List<string>());
            }
        }

        protected override void Start()
        {
            base.Start();

            // Going Hidden here also deactivates the GameObject through the state setter.
            state = TutorialState.Hidden;


            // Each listener registered here is removed in OnDestroy with the same event name and
            // handler, so the two lists must change together.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("partyChanged", OnPartyChanged);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("battleManagerReady", OnEnterCombat);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("worldmapShown", OnEnterWorldMap);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("finishedDungeonStart", OnEnterDungeon);

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("heroFighterInfo", OnHeroFighterInfoUpdate);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("burstAvailable", OnBurstAvailable);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("startFishing", OnEnterFishing);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("fishOnLine", OnFishOnLine);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("fighterRecievedBuff", OnReceivedBuff);

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("battleComplete", OnBattleComplete);
        }

        protected override void OnDestroy()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("partyChanged", OnPartyChanged);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("battleManagerReady", OnEnterCombat);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("worldmapShown", OnEnterWorldMap);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("finishedDungeonStart", OnEnterDungeon);

            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("heroFighterInfo", OnHeroFighterInfoUpdate);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("burstAvailable", OnBurstAvailable);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("startFishing", OnEnterFishing);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("fishOnLine", OnFishOnLine);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("fighterRecievedBuff", OnReceivedBuff);

            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("battleComplete", OnBattleComplete);

            DeregisterSingletonInstance(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Runs only while the GameObject is active, which the state setter controls.
        /// </summary>
        private void Update()
        {
            switch (state)
            {
                case TutorialState.Shown:
                    if (currentTutorial != null)
                    {
                        // A finished FSM means the tutorial completed. FinishTutorial destroys the
                        // FSM object and drops the record from the pending list, so it will not
                        // trigger again.
                        if (currentTutorialFsm.Fsm.Finished == true)
                        {
                            FinishTutorial(currentTutorial, currentTutorialFsm);
                            currentTutorial = null;
                            currentTutorialFsm = null;
                        }

                        // A mode change, for example leaving Combat for the world map, abandons
                        // the tutorial. After a normal finish just above, currentTutorial is
                        // already null and TerminateTutorialEarly does nothing.
                        if (GameState.instanceCurrentGameMode != currentTutorialGameMode)
                        {
                            TerminateTutorialEarly();
                        }
                    }

                    // The manager stays shown while any popup is open, even after the tutorial has
                    // ended.
                    if (currentTutorial == null && PopupsShown() == false)
                    {
                        Hide();
                    }
                    break;
                case TutorialState.Hidden:
                    // Reached only if the object was activated while still Hidden. It switches to
                    // Shown when there is a tutorial or open popup, otherwise it deactivates
                    // again.
                    if (currentTutorial != null || PopupsShown() == true)
                    {
                        state = TutorialState.Shown;
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                    break;
            }
        }
        #endregion Unity Calls

        #region Misc Functions

        public bool IsShown()
        {
            return state != TutorialState.Hidden;
        }

        public bool PopupsShown()
        {
            // True when any managed popup's GameObject is active.
            return popups.Find(p => p.IsShown()) != null;
        }

        public void Hide()
        {
            state = TutorialState.Hidden;
        }
        #endregion

        #region NEW Functionality

        /// <summary>
        /// Ids are compared as exact strings, and the type key always exists, as kept by Awake,
        /// Reset and Read.
        /// </summary>
        public bool HasNewTag(NewItemType type, string id)
        {
            return newItems[type].Contains(id);
        }

        /// <summary>
        /// Removing an id that is not tagged leaves the list unchanged.
        /// </summary>
        public void ClearNewTag(NewItemType type, string id)
        {
            newItems[type].Remove(id);
        }

        /// <summary>
        /// Skips duplicates, so each id appears at most once per type.
        /// </summary>
        public void AddNewTag(NewItemType type, string id)
        {
            if (!newItems[type].Contains(id))
            {
                newItems[type].Add(id);
            }
        }
        #endregion

        #region Tutorial Functionality

        /// <summary>
        /// Starts rec only when no tutorial is running. A call while one runs is ignored, and rec
        /// stays pending for a later trigger.
        /// </summary>
        public void PlayTutorial(TutorialRecord rec)
        {
            // With tutorials disabled, the record is dropped from the pending list instead, so it
            // is not offered again.
            if (!Singleton<GlobalVars>.Instance.enableTutorials)
            {
                pendingTutorials.Remove(rec);
                pendingTutorials.Sort(SortTutorialsByPriority);
                return;
            }

            if (currentTutorial == null)
            {
                currentTutorial = rec;
                // The FSM must sit on the root of the prefab, because GetComponent checks only the
                // instantiated root object.
                GameObject fsmPrefab = Instantiate<GameObject>(currentTutorial.fsmPrefab.asset);
                currentTutorialFsm = fsmPrefab.GetComponent<PlayMakerFSM>();
                // Captured here so Update can abandon the tutorial once the game leaves this mode.
                currentTutorialGameMode = GameState.instanceCurrentGameMode;

                if (currentTutorialFsm != null)
                {
                    // Parenting under this object ties the FSM's active state to the manager's.
                    // The state change below activates the manager.
                    fsmPrefab.transform.SetParent(transform);
                    currentTutorialFsm.enabled = true;
                    state = TutorialState.Shown;
                }
                else
                {
                    // Without an FSM the record cannot run. The log names it, and the instance is
                    // destroyed at once, leaving no running tutorial.
                    Debug.LogError("Record " + currentTutorial.id + " does not have a valid FSM in its prefab!");
                    currentTutorial = null;
                    DestroyImmediate(fsmPrefab);
                }
            }
        }

        #endregion

        #region Popup Functionality

        /// <summary>
        /// Only Mid exists, so popup is always m_midPopup. Setting Shown first activates the
        /// manager before the popup activates itself. The popup is returned so the caller can
        /// listen to its onOKSelected.
        /// </summary>
        public TutorialPopup ShowTutorialPopup(TutorialPopupType type, string titleText, string bodyText, Sprite image)
        {
            TutorialPopup popup = null;
            switch (type)
            {
                case TutorialPopupType.Mid:
                    popup = m_midPopup;
                    break;
            }

            state = TutorialState.Shown;

            popup.ShowTutorial(titleText, bodyText, image);
            UIBehaviourSingleton<VisualFocusManager>.Instance.BringItemIntoFocus(popup.gameObject);

            return popup;
        }

        public void HideTutorialPopups(bool clearFocus)
        {
            // Shown popups are collected first and then hidden. ClearFocus runs once per popup
            // hidden, so with no open popup nothing is cleared.
            List<TutorialPopup> shownPopups = popups.FindAll(p => p.IsShown());
            foreach (TutorialPopup popup in shownPopups)
            {
                popup.Hide();
                if (clearFocus == true)
                {
                    UIBehaviourSingleton<VisualFocusManager>.Instance.ClearFocus();
                }
            }
        }
        #endregion

        #region Solutions

        /// <summary>
        /// Only the first condition pair is checked, and the result is never true in the MainMenu
        /// or None modes. For example, FlagSet fails when the flag is 0 and passes on any nonzero
        /// value, HasItem needs at least one of the item, and None or any unlisted type passes.
        /// </summary>
        private bool AreTutorialConditionsMet(TutorialRecord rec)
        {
            if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.MainMenu ||
                GameState.instanceCurrentGameMode == GameState.CurrentGameMode.None)
                return false;

            switch (rec.conditionType1)
            {
                case TutorialRecord.TutorialConditionType.HasHero:
                    {
                        // The hero must both exist and be in the party.
                        FighterStats stats = Singleton<GameState>.Instance.GetFighterStats(rec.conditionValue1, false);
                        return stats != null && stats.isInParty;
                    }

                case TutorialRecord.TutorialConditionType.FlagSet:
                    return Singleton<GameState>.Instance.GetFlag(rec.conditionValue1) != 0;

                case TutorialRecord.TutorialConditionType.HasItem:
                    return Singleton<GameState>.Instance.inventory.ContainsItem(rec.conditionValue1, 1);

                case TutorialRecord.TutorialConditionType.InCombat:
                    return GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat;

                case TutorialRecord.TutorialConditionType.None:
                default:
                    return true;
            }
        }

        /// <summary>
        /// The list is sorted ascending, so this returns the matching record with the lowest
        /// triggerPriority value whose conditions hold. For example, with matching records at
        /// priorities 1 and 5, the one at 1 is returned. Records whose conditions fail are skipped,
        /// not removed, and are checked again on the next event.
        /// </summary>
        private TutorialRecord FindNextTutorialWithTrigger(TutorialRecord.TutorialTriggerType type)
        {
            for (int i = 0; i < pendingTutorials.Count; i++)
            {
                if (pendingTutorials[i].triggerType == type && AreTutorialConditionsMet(pendingTutorials[i]) == true)
                {
                    return pendingTutorials[i];
                }
            }

            return null;
        }
        #endregion

        #region Event Handling Solutions

        /// <summary>
        /// Nothing happens when no pending record fits.
        /// </summary>
        private void TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType type)
        {
            TutorialRecord tut = FindNextTutorialWithTrigger(type);
            if (tut != null)
            {
                PlayTutorial(tut);
            }
        }

        private void OnPartyChanged(GenericContainer data)
        {
            TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.PartyChanged);
        }

        private void OnEnterCombat(GenericContainer data)
        {
            TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.EnterCombat);
        }

        private void OnEnterWorldMap(GenericContainer data)
        {
            TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.EnterWorldMap);
        }

        private void OnEnterDungeon(GenericContainer data)
        {
            TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.EnterDungeon);
        }

        /// <summary>
        /// Only the presence of the redManaGenerated key is tested, and its value is not checked.
        /// </summary>
        private void OnHeroFighterInfoUpdate(GenericContainer data)
        {
            float redMana;
            if (data.Get("redManaGenerated", out redMana) == true)
            {
                TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.GenerateOvercharge);
            }
        }

        private void OnBurstAvailable(GenericContainer data)
        {
            // Burst events outside combat are ignored.
            if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat)
            {
                TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.BurstAvailable);
            }
        }

        private void OnEnterFishing(GenericContainer data)
        {
            TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.EnterFishing);
        }

        private void OnFishOnLine(GenericContainer data)
        {
            TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.FishOnLine);
        }

        private void OnReceivedBuff(GenericContainer data)
        {
            FighterStats target;
            // Fires only when the payload holds targetFighter and that fighter's record is a hero.
            if (data.Get("targetFighter", out target) == true &&
                target.record.IsHero() == true)
            {
                TryRunNextTutorialWithType(TutorialRecord.TutorialTriggerType.ReceivedBuff);
            }
        }

        /// <summary>
        /// The end of any battle stops a running tutorial.
        /// </summary>
        private void OnBattleComplete(GenericContainer data)
        {
            TerminateTutorialEarly();
        }

        /// <summary>
        /// Destroys the FSM but leaves the record in pendingTutorials, so an abandoned tutorial can
        /// play again on its next trigger. Does nothing when no tutorial runs.
        /// </summary>
        public void TerminateTutorialEarly()
        {
            if (currentTutorial != null)
            {
                if (currentTutorialFsm != null)
                {
                    Destroy(currentTutorialFsm.gameObject);
                }

                currentTutorial = null;
                currentTutorialFsm = null;
                currentTutorialGameMode = GameState.CurrentGameMode.None;
            }
        }
        #endregion

        #region Event Sender Solutions

        /// <summary>
        /// Called from Update once the FSM has finished. The caller clears currentTutorial and
        /// currentTutorialFsm afterwards.
        /// </summary>
        public void FinishTutorial(TutorialRecord rec, PlayMakerFSM fsm)
        {
            Destroy(fsm.gameObject);
            pendingTutorials.Remove(rec);
            pendingTutorials.Sort(SortTutorialsByPriority);
        }
        #endregion

        #region Misc Solutions

        /// <summary>
        /// Orders by ascending triggerPriority: a=2 and b=7 gives -1, so a comes first. List.Sort
        /// is not stable, so records with equal priority may end up in any order.
        /// </summary>
        private int SortTutorialsByPriority(TutorialRecord a, TutorialRecord b)
        {
            if (a.triggerPriority < b.triggerPriority)
            {
                return -1;
            }
            else if (a.triggerPriority > b.triggerPriority)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region Debug Solutions
        /// <summary>
        /// Gives back the fsmPrefab reference each pending entry held, then empties the list.
        /// </summary>
        public void ClearTutorials()
        {
            foreach (TutorialRecord tutorial in pendingTutorials)
            {
                if (tutorial.fsmPrefab != null) tutorial.fsmPrefab.Release();
            }
            pendingTutorials.Clear();
        }

        /// <summary>
        /// Returns false for a record already pending. Otherwise it inserts the record, re-sorts
        /// and takes one reference on its prefab.
        /// </summary>
        public bool AddTutorial(TutorialRecord rec)
        {
            if (!pendingTutorials.Contains(rec))
            {
                pendingTutorials.Add(rec);
                pendingTutorials.Sort(SortTutorialsByPriority);
                if (rec.fsmPrefab != null) rec.fsmPrefab.AddRef();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when the record is not pending. Removal keeps the remaining order, so no
        /// re-sort is needed.
        /// </summary>
        public bool RemoveTutorial(TutorialRecord rec)
        {
            if (pendingTutorials.Contains(rec))
            {
                pendingTutorials.Remove(rec);
                if (rec.fsmPrefab != null) rec.fsmPrefab.Release();
                return true;
            }
            return false;
        }
        #endregion

        #region Serialization Solutions
        /// <summary>
        /// Rebuilds state for a new game. It empties and refills the tag lists, then marks the
        /// listed book pages and sections as new. ClearTutorials releases the old references before
        /// every TutorialRecord is queued again with one reference each.
        /// </summary>
        public void Reset()
        {
            newItems.Clear();
            foreach (NewItemType type in System.Enum.GetValues(typeof(NewItemType)))
            {
                newItems.Add(type, new List<string>());
            }

            AddNewTag(NewItemType.BookPage, "Journal");
            AddNewTag(NewItemType.BookPage, "Inventory");
            AddNewTag(NewItemType.BookPage, "Codex");
            AddNewTag(NewItemType.BookPage, "Character");

            AddNewTag(NewItemType.BookSection, "CombatAbilities");
            AddNewTag(NewItemType.BookSection, "DungeonAbilities");
            AddNewTag(NewItemType.BookSection, "Perks");

            ClearTutorials();
            pendingTutorials.AddRange(BaseRecord<TutorialRecord>.All);
            pendingTutorials.Sort(SortTutorialsByPriority);
            foreach (TutorialRecord tutorial in pendingTutorials)
            {
                if (tutorial.fsmPrefab != null) tutorial.fsmPrefab.AddRef();
            }
        }

        /// <summary>
        /// Writes a count, then pairs of enum key and string list, then the pending count and ids.
        /// The count is the enum length while the loop walks the keys. They agree only because
        /// every key is always present, and Read depends on that count.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
            int numEnums = System.Enum.GetValues(typeof(NewItemType)).Length;
            sfw.WriteInt(numEnums);

            foreach (NewItemType key in newItems.Keys)
            {
                sfw.WriteInt((int)key);
                sfw.WriteListStrings(newItems[key]);
            }

            sfw.WriteInt(pendingTutorials.Count);
            foreach (TutorialRecord tutorial in pendingTutorials)
            {
                // Tutorials are stored by id, in priority order.
                sfw.WriteString(tutorial.id);
            }
        }

        /// <summary>
        /// Replaces the tag table with the saved one. Dictionary.Add throws if the stream repeats a
        /// key.
        /// </summary>
        public void Read(SaveFileReader sfr)
        {
            newItems.Clear();
            int numEntries = sfr.ReadInt();
            for (int i = 0; i < numEntries; i++)
            {
                int key = sfr.ReadInt();
                List<string> value = sfr.ReadListStrings();
                newItems.Add((NewItemType)key, value);

            }

            // Adds empty lists for any types the save did not include.
            foreach (NewItemType type in System.Enum.GetValues(typeof(NewItemType)))
            {
                if (!newItems.ContainsKey(type))
                {
                    newItems.Add(type, new List<string>());
                }
            }

            // Saves below version 77 hold no tutorial list, and then the current pending list is
            // left as it is.
            if (sfr.version >= 77)
            {
                ClearTutorials();
                int numTutorials = sfr.ReadInt();
                for (int i = 0; i < numTutorials; i++)
                {
                    string id = sfr.ReadString();
                    TutorialRecord rec = BaseRecord<TutorialRecord>.Find(id);
                    // Ids with no matching record are dropped.
                    if (rec != null) pendingTutorials.Add(rec);
                }

                pendingTutorials.Sort(SortTutorialsByPriority);
                foreach (TutorialRecord tutorial in pendingTutorials)
                {
                    if (tutorial.fsmPrefab != null) tutorial.fsmPrefab.AddRef();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Console commands that edit the pending list. The add and remove commands do nothing without
    /// an argument, and they log when the id is unknown or the list already matches.
    /// </summary>
    class TutorialManagerConsole
    {
        [Tilde.ConsoleCommand("clear_tutorials", "Clears all pending tutorials")]
        public static void Command_ClearTutorials(string[] vals)
        {
            UIBehaviourSingleton<TutorialManager>.Instance.ClearTutorials();
        }

        [Tilde.ConsoleCommand("add_tutorial", "usage: add_tutorial [id] - adds the specified tutorial to list of unseen tutorials")]
        public static void Command_AddTutorial(string[] vals)
        {
            if (vals.Length > 0)
            {
                TutorialRecord tutorial = BaseRecord<TutorialRecord>.Find(vals[0]);
                if (tutorial != null)
                {
                    if (!UIBehaviourSingleton<TutorialManager>.Instance.AddTutorial(tutorial))
                    {
                        Debug.LogFormat("Tutorial with id {0} is already in pending tutorials", vals[0]);
                    }
                }
                else
                {
                    Debug.LogFormat("No tutorial with id {0} found!", vals[0]);
                }
            }
        }

        [Tilde.ConsoleCommand("remove_tutorial", "usage: remove_tutorial [id] - removes the specified tutorial from list of unseen tutorials")]
        public static void Command_RemoveTutorial(string[] vals)
        {
            if (vals.Length > 0)
            {
                TutorialRecord tutorial = BaseRecord<TutorialRecord>.Find(vals[0]);
                if (tutorial != null)
                {
                    if (!UIBehaviourSingleton<TutorialManager>.Instance.RemoveTutorial(tutorial))
                    {
                        Debug.LogFormat("Tutorial with id {0} not in pending tutorials", vals[0]);
                    }
                }
                else
                {
                    Debug.LogFormat("No tutorial with id {0} found!", vals[0]);
                }
            }
        }
    }
}
