/*
 * Groups quest trackers under one objective and drives that objective's state in the global game
 * state. Activate turns every tracker on, marks the objective Active and starts listening for
 * "questTrackerComplete"; each such event re-checks all trackers and, once all are complete, moves
 * the objective to AwaitingCompletion. Deactivate turns the trackers off, stops listening and can
 * lock the objective. Write and Read store the objective id and each tracker behind a type tag, so
 * a saved quest is rebuilt with fresh tracker instances.
 */
namespace BC
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    public class Quest : ISaveState
    {
        private List<IQuestTracker> m_questTrackers = new List<IQuestTracker>();

        public Quest(ObjectiveRecord objective)
        {
            objectiveRecord = objective;
        }

        private ObjectiveRecord objectiveRecord { get; set; }

        /// <summary>
        /// Removes the completion listener when a quest is collected without Deactivate having been
        /// called.
        /// </summary>
        ~Quest()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("questTrackerComplete", TestCompletion);
        }

        public void AddQuestTracker(IQuestTracker questTracker)
        {
            if (questTracker != null)
            {
                m_questTrackers.Add(questTracker);
            }
        }

        public void RemoveQuestTracker(IQuestTracker questTracker)
        {
            if (questTracker != null)
            {
                m_questTrackers.Remove(questTracker);
            }
        }

        public bool QuestComplete()
        {
            // A quest with no trackers counts as complete at once, so the first completion event
            // moves its objective straight to AwaitingCompletion.
            if (m_questTrackers == null || m_questTrackers.Count <= 0)
            {
                // nothing to complete
                return true;
            }

            // each tracker returns some data.  (fighters defeated, items found, sequence started etc)
            foreach (IQuestTracker questTracker in m_questTrackers)
            {
                // if any tracker isn't complete return false
                if (!questTracker.IsComplete)
                {
                    return false;
                }
            }

            // if we get here all questTrackers are complete
            return true;
        }

        public void Activate()
        {
            foreach (IQuestTracker questTracker in m_questTrackers)
            {
                questTracker.Activate();
            }

            if (objectiveRecord != null)
            {
                Singleton<GameState>.Instance.SetObjectiveState(objectiveRecord.id, ObjectiveRecord.State.Active);
            }

            // TestCompletion ignores the event data, so it runs on every such event, not just
            // those raised for this quest's trackers.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("questTrackerComplete", TestCompletion);
        }

        public void Deactivate(bool setObjectiveLocked = false)
        {
            foreach (IQuestTracker questTracker in m_questTrackers)
            {
                questTracker.Deactivate();
            }

            // The objective is locked only when asked; by default its state is left as it was.
            if (setObjectiveLocked && objectiveRecord != null)
            {
                Singleton<GameState>.Instance.SetObjectiveState(objectiveRecord.id, ObjectiveRecord.State.Locked);
            }


            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("questTrackerComplete", TestCompletion);
        }

        private void TestCompletion(GenericContainer data)
        {
            // One tracker finishing triggers a full re-check; the objective advances only when
            // every tracker here is complete.
            if (QuestComplete() && objectiveRecord != null)
            {
                Singleton<GameState>.Instance.SetObjectiveState(objectiveRecord.id, ObjectiveRecord.State.AwaitingCompletion);
            }
        }

        public void Write(SaveFileWriter sfw)
        {
            // Save layout is objective id, tracker count, then per tracker its type tag followed
            // by its own data; Read consumes the same fields in the same order.
            sfw.WriteString(objectiveRecord.id);
            sfw.WriteInt(m_questTrackers.Count);
            foreach (IQuestTracker questTracker in m_questTrackers)
            {
                sfw.WriteEnum(questTracker.type);
                questTracker.Write(sfw);
            }
        }

        public void Read(SaveFileReader sfr)
        {
            string id = sfr.ReadString();
            // The objective record is looked up again by id, so the restored quest refers to the
            // current record for that id.
            objectiveRecord = ObjectiveRecord.Find(id);
            int numQuestTrackers = sfr.ReadInt();
            m_questTrackers = new List<IQuestTracker>();
            for (int i = 0; i < numQuestTrackers; i++)
            {
                switch (sfr.ReadEnum<EQuestTrackerType>())
                {
                    case EQuestTrackerType.FIGHTERS:
                        {
                            // Each tracker is created as a new ScriptableObject instance and
                            // filled from the data that follows its tag.
                            QuestTrackerFighters fighterQuest = ScriptableObject.CreateInstance<QuestTrackerFighters>();
                            fighterQuest.Read(sfr);
                            HardcodedVesselWarFix(id, fighterQuest);
                            m_questTrackers.Add(fighterQuest);
                        }
                        break;
                    case EQuestTrackerType.ITEMS:
                        {
                            QuestTrackerItems itemQuest = ScriptableObject.CreateInstance<QuestTrackerItems>();
                            itemQuest.Read(sfr);
                            m_questTrackers.Add(itemQuest);
                        }
                        break;
                }
            }
        }

        // HACK HACK HACK: this is needed for existing saves that need the vesselwarfighters only count
        // and without this I'd have to advance the save date which would deprecate all current rc saves...
        private void HardcodedVesselWarFix(string objectiveId, QuestTrackerFighters fighterTracker)
        {
            // The any-fighter kill requirement is not part of the fighter tracker's save data, so
            // for these two objective ids it is set back to 10 on every load.
            if (objectiveId == "VesselWar" || objectiveId == "VesselWar2")
            {
                fighterTracker.OverrideQuestKillAnyCount(10);
            }
        }

        public void Reset()
        {
            m_questTrackers = new List<IQuestTracker>();
            objectiveRecord = null;
        }
    }
}
