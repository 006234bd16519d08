/*
 * Shows an ability's name, energy cost and icon as a clickable placard that forwards clicks
 * through onClicked. Assigning abilityRecord redraws it, and a null record hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityPlacard : MonoBehaviour
{
    private Image m_icon;
    private Text m_name;
    private Text m_mana;

    private AbilityRecord m_abilityRecord;

    [HideInInspector]
    public UnityEngine.Events.UnityEvent onClicked;

    void Start()
    {
        // The Icon, Name and Mana children are looked up by name, and the placard starts hidden
        // until a record is assigned.
        m_icon = gameObject.FindChildByName("Icon").GetComponent<Image>();
        m_name = gameObject.FindChildByName("Name").GetComponent<Text>();
        m_mana = gameObject.FindChildByName("Mana").GetComponent<Text>();

        var button = gameObject.GetComponent<Clickable>();
        button.onPointerClick.AddListener(() => { onClicked.Invoke(); });

        gameObject.SetActive(false);
    }

    public AbilityRecord abilityRecord
    {
        get
        {
            return m_abilityRecord;
        }
        set
        {
            m_abilityRecord = value;
            UpdateVisual();
        }
    }

    private void UpdateVisual()
    {
        if (m_abilityRecord != null)
        {
            gameObject.SetActive(true);
            m_name.text = m_abilityRecord.name;
            m_mana.text = string.Format("{0}", m_abilityRecord.energyCost);
            m_icon.sprite = m_abilityRecord.portrait;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
