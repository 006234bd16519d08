/*
 * Builds one row per buff from a pool of entries cloned from the inactive template. The pool only
 * grows, and rows past the current count are hidden. ShowBuffs records which icon opened the
 * popup, fills and places it, and shows it only when there is at least one buff. HideBuffs closes
 * it only for that same icon. Init is idempotent and runs from both Awake and ShowBuffs, because
 * ShowBuffs can reach a popup that is still inactive and has not had Awake yet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BC
{
    /// <summary>
    /// The popup that lists the buffs behind one buff icon of a fighter's UI: icon, name, stack count, duration left
    /// and the description of each. It opens next to the icon it is shown for (to the left of it when flipped,
    /// as for the fighters on the right) and closes when that icon asks for it to be hidden.
    /// Entries are copies of the child "BuffEntry" with children "BuffIcon", "BuffName", "BuffQuantity",
    /// "BuffDuration" and "BuffDesc".
    /// </summary>
    public class BuffPopup : MonoBehaviour
    {
        [SerializeField]
        Vector3 m_offset = new Vector3(40f, 0f, 0f);

        class BuffEntry
        {
            public GameObject root;
            public Image icon;
            public TextMeshProUGUI name;
            public TextMeshProUGUI quantity;
            public TextMeshProUGUI duration;
            public TextMeshProUGUI description;
        }

        GameObject m_entryTemplate;
        List<BuffEntry> m_entries = new List<BuffEntry>();
        GameObject m_shownFor;
        bool m_initialized;

        public GameObject shownFor { get { return m_shownFor; } }

        void Awake()
        {
            Init();
            // If ShowBuffs ran first, its SetActive(true) triggers this Awake with m_shownFor
            // already set, so the popup is not hidden again.
            if (m_shownFor == null)
            {
                gameObject.SetActive(false);
            }
        }

        void Init()
        {
            if (m_initialized)
            {
                return;
            }
            m_initialized = true;

            m_entryTemplate = gameObject.FindChildByName("BuffEntry", true);
            if (m_entryTemplate != null)
            {
                // Clones copy this inactive state, so each row starts hidden until ShowBuffs fills
                // and activates it.
                m_entryTemplate.SetActive(false);
            }
        }

        public void ShowBuffs(GameObject target, List<CombatBuffInstance> buffs, List<int> quantities, bool flip)
        {
            Init();

            m_shownFor = target;

            int count = buffs != null ? buffs.Count : 0;
            while (m_entries.Count < count && m_entryTemplate != null)
            {
                m_entries.Add(CreateEntry());
            }

            for (int i = 0; i < m_entries.Count; i++)
            {
                BuffEntry entry = m_entries[i];
                if (i < count)
                {
                    CombatBuffInstance buff = buffs[i];
                    // A missing or shorter quantities list defaults to 1, which FillEntry shows as
                    // no stack text. For example, with 3 buffs and 2 quantities, the third row
                    // gets 1.
                    int quantity = (quantities != null && i < quantities.Count) ? quantities[i] : 1;
                    FillEntry(entry, buff, quantity);
                    entry.root.SetActive(true);
                }
                else
                {
                    entry.root.SetActive(false);
                }
            }

            if (target != null)
            {
                // Only x is mirrored: the default (40,0,0) becomes (-40,0,0).
                Vector3 offset = flip ? new Vector3(-m_offset.x, m_offset.y, m_offset.z) : m_offset;
                transform.position = target.transform.position + offset;
            }

            // A null or empty list hides the popup but leaves m_shownFor pointing at target.
            gameObject.SetActive(count > 0);
        }

        public void HideBuffs(GameObject target)
        {
            // another icon may have opened the popup since; only its own icon closes it
            if (target == m_shownFor)
            {
                m_shownFor = null;
                gameObject.SetActive(false);
            }
        }

        BuffEntry CreateEntry()
        {
            // The clone is parented beside the template with worldPositionStays false, so it keeps
            // the template's local layout.
            GameObject go = Instantiate(m_entryTemplate, m_entryTemplate.transform.parent, false);
            BuffEntry entry = new BuffEntry();
            entry.root = go;
            entry.icon = GetChildComponent<Image>(go, "BuffIcon");
            entry.name = GetChildComponent<TextMeshProUGUI>(go, "BuffName");
            entry.quantity = GetChildComponent<TextMeshProUGUI>(go, "BuffQuantity");
            entry.duration = GetChildComponent<TextMeshProUGUI>(go, "BuffDuration");
            entry.description = GetChildComponent<TextMeshProUGUI>(go, "BuffDesc");
            return entry;
        }

        static T GetChildComponent<T>(GameObject parent, string childName) where T : Component
        {
            GameObject child = parent.FindChildByName(childName, true);
            // Returns null when the child or component is absent; FillEntry skips such fields.
            return child != null ? child.GetComponent<T>() : null;
        }

        static void FillEntry(BuffEntry entry, CombatBuffInstance buff, int quantity)
        {
            CombatBuffRecord record = buff.record;

            if (entry.icon != null)
            {
                entry.icon.sprite = record.icon;
            }
            if (entry.name != null)
            {
                // Falls back to the record id when the record has no name.
                entry.name.text = record.name != null ? (string)record.name : record.id;
            }
            if (entry.quantity != null)
            {
                // A quantity of 1 or less leaves the text blank; 3 gives "x3".
                entry.quantity.text = quantity > 1 ? string.Format("x{0}", quantity) : string.Empty;
            }
            if (entry.duration != null)
            {
                // Duration text appears only when the record has a duration type other than None
                // and a positive duration.
                bool hasDuration = record.durationType != CombatBuffRecord.ProcOrDurationType.None && record.duration > 0;
                entry.duration.text = hasDuration ? buff.CalculateDurationText() : string.Empty;
            }
            if (entry.description != null)
            {
                entry.description.text = record.description != null ? buff.CalculateDescription() : string.Empty;
            }
        }
    }
}
