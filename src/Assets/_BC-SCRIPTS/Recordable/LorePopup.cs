/*
 * Fills and animates the lore scroll popup from either a LoreDispenser or a LoreRecord. Start
 * caches the animator and the child text objects by name. Each assignment to loreDispenser or
 * loreRecord clears the other source and rebuilds the text through UpdateVisual, so those setters
 * and show must only be used after Start has run. Text fields with nothing to show are hidden
 * rather than left blank.
 */
using UnityEngine;
using TMPro;
using BC;

public class LorePopup : MonoBehaviour
{
    #region Properties
    /// <summary>
    /// Shared by every popup and created by the first Start that finds it unset.
    /// </summary>
    private static LocString loreEntryTitleHeader { get; set; }

    private Animator animator { get; set; }
    private GameObject divider { get; set; }
    private GameObject entryAdded { get; set; }
    private TextMeshProUGUI titleText { get; set; }
    private TextMeshProUGUI entryTitleText { get; set; }
    private TextMeshProUGUI bodyText { get; set; }
    public AirshipUIScrollableBox scrollableBox { get; set; }

    /// <summary>
    /// Visibility is driven by the animator's Show bool rather than by activating the object.
    /// </summary>
    public bool show { set { animator.SetBool("Show", value); } }

    private LoreDispenser m_loreDispenser;
    public LoreDispenser loreDispenser
    {
        get { return m_loreDispenser; }
        set
        {
            m_loreRecord = null;
            m_loreDispenser = value;
            UpdateVisual();
        }
    }

    private LoreRecord m_loreRecord;
    public LoreRecord loreRecord
    {
        get { return m_loreRecord; }
        set
        {
            m_loreRecord = value;
            m_loreDispenser = null;
            UpdateVisual();
        }
    }
    #endregion

    // Use this for initialization
    void Start()
    {
        if (loreEntryTitleHeader == null)
        {
            loreEntryTitleHeader = new LocString("LoreUI/LoreEntryTitle");
        }

        scrollableBox = GetComponentInChildren<AirshipUIScrollableBox>();
        animator = gameObject.FindChildByName("LoreAnimator", true).GetComponent<Animator>();
        divider = gameObject.FindChildByName("Divider", true);
        entryAdded = gameObject.FindChildByName("Text_EntryAdded", true);
        GameObject txt = gameObject.FindChildByName("Text", true);
        if (txt != null)
        {
            bodyText = txt.GetComponent<TextMeshProUGUI>();
        }
        txt = gameObject.FindChildByName("Title", true);
        if (txt != null)
        {
            titleText = txt.GetComponent<TextMeshProUGUI>();
        }
        txt = gameObject.FindChildByName("TitleSub", true);
        if (txt != null)
        {
            entryTitleText = txt.GetComponent<TextMeshProUGUI>();
        }
        show = false;
    }


    /// <summary>
    /// A missing translation falls back to the trimmed key, prefixed with a red marker unless
    /// warnings are hidden. Trailing whitespace is then trimmed from the result.
    /// </summary>
    private string GetString(string key)
    {
        key = key.Trim();
        string keyText = Localization.Instance.Get(key);
        if (keyText.Blank() == true)
        {
            keyText = (GlobalVars.Instance.hideLocWarnings == true ? key : ("<color=red>LOC ME: </color>" + key));
        }
        keyText = keyText.TrimEnd(null);

        return (keyText);
    }


    /// Shows the record and lore text from either the lore dispenser or passed record
    private void UpdateVisual()
    {
        string title = null, body = null, entryTitle = null;
        LoreRecord rec = null;
        LoreChainRecord chain = null;
        // A dispenser with a record uses that record and the dispenser's chain. A dispenser
        // without a record shows its own localized title and text keys instead.
        if (m_loreDispenser != null)
        {
            if (m_loreDispenser.lorePieceRecord != null)
            {
                rec = m_loreDispenser.lorePieceRecord;
                chain = m_loreDispenser.loreChainRecord;
            }
            else
            {
                title = GetString(m_loreDispenser.title);
                body = GetString(m_loreDispenser.text);
            }
        }
        else if (m_loreRecord != null)
        {
            rec = m_loreRecord;
            chain = LoreManager.Instance.LookUpChainByRecord(m_loreRecord);
        }

        // Title, entry line and body come from the record only when both record and chain exist; a
        // record whose chain is null leaves all three empty. Example: the third of five pieces has
        // IndexOf 2, so the entry line is formatted with 3, 5 and the record name.
        if (rec != null && chain != null)
        {
            title = chain.title;
            int curPieceIdx = chain.lorePieces.IndexOf(rec) + 1;
            int totalPieces = chain.lorePieces.Count;

            entryTitle = loreEntryTitleHeader.Format(curPieceIdx, totalPieces, rec.name);
            body = rec.desc;
        }

        // The entry-added marker shows only for a record the player has not unlocked yet.
        entryAdded.SetActive((rec != null) && (LoreManager.Instance.IsLoreUnlocked(rec) == false));

        titleText.gameObject.SetActive(string.IsNullOrEmpty(title) == false);
        titleText.text = title;

        divider.SetActive(string.IsNullOrEmpty(title) == false);

        bodyText.gameObject.SetActive(string.IsNullOrEmpty(body) == false);
        bodyText.text = body;

        entryTitleText.gameObject.SetActive(string.IsNullOrEmpty(entryTitle) == false);
        entryTitleText.text = entryTitle;
    }
}
