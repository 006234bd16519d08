/*
 * Turns inspector-assigned tracker assets into a Quest for a given objective, cloning each asset
 * so every quest gets its own tracker state.
 */
namespace BC
{
    using System.Collections.Generic;
    using UnityEngine;

    public class QuestParams : MonoBehaviour
    {
        [Tooltip("Only place scriptable objects of type IQuestTracker")]
        [SerializeField]
        private List<ScriptableObject> m_questTrackerPrefabs = new List<ScriptableObject>();


        public Quest GetQuest(ObjectiveRecord objective)
        {
            Quest retval = new Quest(objective);

            foreach (ScriptableObject obj in m_questTrackerPrefabs)
            {
                // Entries that don't implement IQuestTracker are skipped without warning.
                IQuestTracker questTracker = obj as IQuestTracker;
                if (questTracker != null)
                {
                    retval.AddQuestTracker(Instantiate(obj) as IQuestTracker);
                }
            }

            return retval;
        }
    }
}
