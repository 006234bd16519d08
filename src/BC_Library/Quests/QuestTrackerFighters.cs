/*
 * Tracks a fighter-kill requirement: per-id or per-tag kill targets plus an optional count of any
 * fighters killed. While active it listens for "monsterKilled", adds each reported count to every
 * matching target and drops targets once met; when none remain and the any-fighter count is
 * reached it marks itself complete, notifies and stops listening. Save data holds only the
 * completion flag and the remaining targets.
 */
namespace BC
{
    using System.Collections.Generic;
    using UnityEngine;

    public class QuestTrackerFighters : ScriptableObject, IQuestTracker, ISaveState
    {
        [SerializeField]
        private int m_anyFighterKillCount = 0;
        [HideInInspector]
        [SerializeField]
        private List<SIDTracker> m_fightersToKill = new List<SIDTracker>();

        private Dictionary<int, List<FighterRecord>> tagBasedRecordList { get; set; }
        private int fightersKilled { get; set; }

        public EQuestTrackerType type
        {
            get { return EQuestTrackerType.FIGHTERS; }
        }

        // quests complete automatically via the awake part of a prefab/serializable object nonsense
        public bool IsComplete { get; private set; }

        private void Awake()
        {
            fightersKilled = 0;
            IsComplete = false;
            // Lookups in these tables give indices into m_fightersToKill, so they are rebuilt
            // whenever that list changes.
            tagBasedRecordList = QuestTrackerUtil.GenerateTagRecordLists<FighterRecord>(m_fightersToKill);
        }

        private void OnDestroy()
        {
            Deactivate();
        }

        public void Activate()
        {
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("monsterKilled", MonsterKilledHandler);
        }

        public void Deactivate()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("monsterKilled", MonsterKilledHandler);
        }

        private void MonsterKilledHandler(GenericContainer data)
        {
            string ID;
            int count;

            // Events missing either field skip the counting but still reach the completion check
            // below.
            if (data.Get("objectID", out ID) && data.Get("count", out count))
            {
                if (ID.Blank() || !FighterRecord.ContainsId(ID))
                    return;

                if (m_anyFighterKillCount > 0)
                {
                    // The any-fighter tally rises by one per event, whatever the event's count.
                    ++fightersKilled;
                }
                
                List<int> trackerIndices = QuestTrackerUtil.GetIndicesFromTagLists<FighterRecord>(tagBasedRecordList, ID);
                int id_index = QuestTrackerUtil.GetIdIndex(m_fightersToKill, ID); // monsterType is its id, not its type
                // A target matched both by tag and by exact id is counted once, not twice.
                if (id_index >= 0 && !trackerIndices.Contains(id_index))
                {
                    trackerIndices.Add(id_index);
                }

                // Indices are walked from highest to lowest so RemoveAt on a finished target
                // doesn't shift those still to update; e.g. for [3, 1], removing 3 leaves index 1
                // valid.
                trackerIndices.Sort();
                trackerIndices.Reverse();
                foreach (int trackerIndex in trackerIndices)
                {
                    SIDTracker tracker = m_fightersToKill[trackerIndex];
                    tracker.obtainedQuantity += count;
                    m_fightersToKill[trackerIndex] = tracker;
                    if (tracker.IsComplete)
                    {
                        m_fightersToKill.RemoveAt(trackerIndex);
                        tagBasedRecordList = QuestTrackerUtil.GenerateTagRecordLists<FighterRecord>(m_fightersToKill);
                    }
                }
            }
            
            // True when no any-fighter count is set or the tally has reached it; e.g. count 10
            // with 7 kills gives false.
            bool anyKilledOK = !(m_anyFighterKillCount > 0 && fightersKilled < m_anyFighterKillCount);
            if (m_fightersToKill.Count <= 0 && anyKilledOK)
            {
                IsComplete = true;
                QuestTrackerUtil.NotifyComplete();
                Deactivate();
            }
        }

        public void OverrideQuestKillAnyCount( int count )
        {
            // Negative counts are clamped to 0, which turns the any-fighter requirement off.
            m_anyFighterKillCount = count < 0 ? 0 : count;
        }

        public void Write(SaveFileWriter sfw)
        {
            sfw.WriteBool(IsComplete);
            if (!IsComplete)
            {
                // A completed tracker saves only its flag; kill tallies and the any-fighter count
                // are never saved.
                sfw.WriteList<SIDTracker>(m_fightersToKill);
            }
        }

        public void Read(SaveFileReader sfr)
        {
            IsComplete = sfr.ReadBool();

            if (!IsComplete)
            {
                // When the saved flag says complete, the target list is left as it was before
                // Read.
                m_fightersToKill = sfr.ReadList<SIDTracker>();
                tagBasedRecordList = QuestTrackerUtil.GenerateTagRecordLists<FighterRecord>(m_fightersToKill);
            }
        }

        public void Reset()
        {
            m_fightersToKill = new List<SIDTracker>();
            IsComplete = false;  // no point in walking through a list that wasn't saved, keep our state sane
        }
    }
}
