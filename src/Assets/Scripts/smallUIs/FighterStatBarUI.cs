/*
 * A labelled progress bar for one fighter stat. Set only stores the title and value and marks the
 * bar dirty. The next LateUpdate copies both onto the Title text and the MeterFill_progress bar,
 * so several calls within one frame result in only the last values being drawn.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class FighterStatBarUI : UIBehaviour
{
    private string title { get; set; }

    private ProgressBar bar { get; set; }

    private TextMeshProUGUI titleText { get; set; }

    private bool m_isDirty;
    private float m_value;

    protected override void Awake()
    {
        base.Awake();
        titleText = gameObject.FindChildByName("Title", true).GetComponent<TextMeshProUGUI>();
        bar = gameObject.FindChildByName("MeterFill_progress", true).GetComponent<ProgressBar>();
    }

    public void Set(string _title, float _value)
    {
        title = _title;
        m_value = _value;
        m_isDirty = true;
    }

    private void LateUpdate()
    {
        if (m_isDirty)
        {
            titleText.text = title;
            bar.value = m_value;
            m_isDirty = false;
        }
    }
}
