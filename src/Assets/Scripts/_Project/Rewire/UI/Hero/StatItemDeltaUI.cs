/*
 * Holds one stat's text plus a row of per-effect entries, each showing either a numeric delta or a
 * text. The entries are the children named EffectIconGroup_1, EffectIconGroup_2 and so on,
 * collected in Awake, and callers address them by zero-based index. Setting any entry also shows
 * the whole item, while ClearStatDeltas hides every entry and the item itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace BC {
    [AddComponentMenu("StatItemDeltaUI")]
    public class StatItemDeltaUI : UIBehaviour
    {
        private LocString locString { get; set; }
        private TextMeshProUGUI statsText { get; set; }
        private List<ItemDeltaStatEntryUI> statEntryUIs { get; set; }

        protected override void Awake()
        {
            base.Awake();
            SimpleEventSystem.Instance.RegisterEventListener("onFontsChanged", OnLanguageChanged);

            statEntryUIs = new List<ItemDeltaStatEntryUI>();
            int i = 1;
            // Scans numbered children until the first missing name. A gap ends the scan: with
            // EffectIconGroup_1, _2 and _4, only two entries are kept, at indices 0 and 1.
            while (true)
            {
                string childName = string.Format("EffectIconGroup_{0}", i++);
                var child = gameObject.FindChildByName(childName, true);
                if (child == null)
                {
                    break;
                }

                var entryUI = child.GetComponent<ItemDeltaStatEntryUI>();
                statEntryUIs.Add(entryUI);
            }
            statsText = gameObject.FindChildByName("StatsText", true).GetComponent<TextMeshProUGUI>();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SimpleEventSystem.Instance.DeregisterEventListener("onFontsChanged", OnLanguageChanged);
        }

        /// <summary>
        /// Runs on the "onFontsChanged" event and reassigns the stored LocString so the label
        /// re-renders. Nothing happens before SetStatText has stored one.
        /// </summary>
        private void OnLanguageChanged(GenericContainer data) {
            if(locString != null && statsText != null) {
                statsText.text = locString;
            }
        }

        public void SetStatText(LocString ls)
        {
            locString = ls;
            statsText.text = (ls != null) ? ls : string.Empty;
        }

        public void ClearStatDeltas()
        {
            for (var i = 0; i < statEntryUIs.Count; i++)
            {
                statEntryUIs[i].gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
        }

        public void ClearStatDeltaAtIndex(int index)
        {
            // An index past the collected entries is ignored, here and in both setters below.
            if (index < statEntryUIs.Count)
            {
                statEntryUIs[index].gameObject.SetActive(false);
            }
        }

        public void SetStatDeltaAtIndex(int delta, int index)
        {
            if (index < statEntryUIs.Count)
            {
                statEntryUIs[index].gameObject.SetActive(true);
                statEntryUIs[index].SetDelta(delta);

                // Shows the item as well, because ClearStatDeltas may have hidden it.
                gameObject.SetActive(true);
            }
        }

        public void SetTextAtIndex(string text, int index)
        {
            if (index < statEntryUIs.Count)
            {
                statEntryUIs[index].gameObject.SetActive(true);
                statEntryUIs[index].SetText(text);

                gameObject.SetActive(true);
            }            
        }
    }
}
