/*
 * Shows a lore popup and, once it closes, records the lore as obtained. OnEnter opens the popup by
 * record id and OnUpdate polls the popup manager each update. An unknown id logs an error and
 * finishes without showing anything.
 */
using BC;
using UnityEngine;
using UnityEngine.Events;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    public class ShowAndAddLore : FsmStateAction
    {
        [Tooltip("Lore to earn")]
        public string loreRecordId;

        public override void Reset()
        {
            loreRecordId = null;
        }

        public override void OnEnter()
        {
            LoreRecord lore = LoreRecord.Find(loreRecordId);
            if (lore != null)
            {
                LorePopupManager.Instance.Show(lore);
            }
            else
            {
                Debug.LogError("No Lore with ID " + loreRecordId);
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!LorePopupManager.Instance.IsShown())
            {
                // Looks the record up again by the same id instead of keeping the one found in
                // OnEnter.
                LoreRecord lore = LoreRecord.Find(loreRecordId);
                LoreManager.Instance.AddObtainedLore(lore, true);
                Finish();
            }
        }
    }
}
