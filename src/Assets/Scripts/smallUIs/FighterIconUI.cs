/*
 * Portrait tile for one fighter, showing its portrait, its name and a "new" tag. Every setter only
 * stores its value and marks the tile dirty, and LateUpdate redraws at most once per frame through
 * UpdateVisual. The tile holds a UI-resource reference on whichever FighterRecord it shows,
 * released when the record is replaced or the tile is destroyed. A portrait-changed event swaps
 * the sprite straight away, without waiting for the dirty flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

using BC;

public class FighterIconUI : UIBehaviour
{
    public AirshipButton button { get; private set; }

    public bool anonymize
    {
        get
        {
            return m_anonimize;
        }
        set
        {
            m_anonimize = value;
            isDirty = true;
        }
    }

    public bool showNew
    {
        get
        {
            return m_showNew;
        }
        set
        {
            m_showNew = value;
            isDirty = true;
        }
    }
    
    public FighterRecord fighterRecord
    {
        get
        {
            return m_fighterRecord;
        }
        // Reference counting keeps the record's UI resources alive while the tile shows it.
        // Assigning the same record again releases once and adds once, so the count ends
        // unchanged.
        set
        {
            if (m_fighterRecord != null)
            {
                fighterRecord.ReleaseUIResources();
            }
            m_fighterRecord = value;
            if (m_fighterRecord != null)
            {
                fighterRecord.AddRefUIResources();
            }

            isDirty = true;
        }
    }

    public bool valid
    {
        get
        {
            return m_isValid;
        }
        set
        {
            m_isValid = value;
            // The button's enabled state changes immediately. The invalid overlay only updates on
            // the next redraw, and only while a record is set.
            button.SetUIEnabled(value);
            isDirty = true;
        }
    }

    private bool isDirty { get; set; }
    private Image iconImage { get; set; }
    private Image newIndicatorImage { get; set; }
    private TextMeshProUGUI nameLabel { get; set; }
    private GameObject invalidGO { get; set; }

    private FighterRecord m_fighterRecord;

    private bool m_anonimize;
    private bool m_showNew;
    /// <summary>
    /// Tiles start out valid, so the invalid overlay stays hidden until valid is set to false.
    /// </summary>
    private bool m_isValid = true;

    protected override void Awake()
    {
        base.Awake();
        button = gameObject.GetComponent<AirshipButton>();
        // The Icon, NameLabel and NewItemTag children are required here, while Invalid is
        // optional.
        iconImage = gameObject.FindChildByName("Icon", true).GetComponent<Image>();
        nameLabel = gameObject.FindChildByName("NameLabel", true).GetComponent<TextMeshProUGUI>();
        newIndicatorImage = gameObject.FindChildByName("NewItemTag", true).GetComponent<Image>();

        //flip the fighter portrait around so they look towards the center of the screen from the left.
        var newScale = iconImage.transform.localScale;
        newScale.x = -newScale.x;
        iconImage.transform.localScale = newScale;
        invalidGO = gameObject.FindChildByName("Invalid", true);
        if (invalidGO != null)
        {
            invalidGO.SetActive(false);
        }

        //portrait can be regenerated and reset itself
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("fighterPortraitsChanged", OnFighterPortraitsChanged);
    }

    protected override void Start()
    {
        base.Start();
        // Start forces a first redraw, so a tile with no record set hides its icon, name and tag.
        isDirty = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("fighterPortraitsChanged", OnFighterPortraitsChanged);

        if (m_fighterRecord != null)
        {
            fighterRecord.ReleaseUIResources();
        }
    }

    private void LateUpdate()
    {
        if (isDirty)
        {
            UpdateVisual();
            isDirty = false;
        }
    }

    private void OnFighterPortraitsChanged(GenericContainer data)
    {
        if (m_fighterRecord != null)
        {
            // Only the sprite is replaced here. Colour, name and tag keep their current values.
            iconImage.sprite = m_fighterRecord.portrait;
        }
    }

    private void UpdateVisual()
    {
        if (m_fighterRecord != null)
        {
            if (invalidGO != null)
            {
                invalidGO.SetActive(!m_isValid);
            }
            iconImage.gameObject.SetActive(true);
           
            iconImage.sprite = m_fighterRecord.portrait;
            
            if (anonymize)
            {
                // An anonymized fighter is drawn as a black silhouette, and its name is replaced
                // by the localized hidden-value string.
                iconImage.color = new Color(0.0f, 0.0f, 0.0f);
            }
            else
            {
                iconImage.color = new Color(1.0f, 1.0f, 1.0f);
            }

            newIndicatorImage.gameObject.SetActive(showNew);

            nameLabel.gameObject.SetActive(true);
            if (anonymize)
            {
                nameLabel.text = Singleton<Localization>.Instance.Get("Global/hiddenValue");
            }
            else
            {
                nameLabel.text = m_fighterRecord.name;
            }
        }
        else
        {
            // With no record set, the icon, name and tag are hidden, and the invalid overlay keeps
            // its last state.
            iconImage.gameObject.SetActive(false);
            nameLabel.gameObject.SetActive(false);
            newIndicatorImage.gameObject.SetActive(false);
        }
    }
}
