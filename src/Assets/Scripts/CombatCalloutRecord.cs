using BC;
using UnityEngine;

/// <summary>
/// A floating combat text ("Crit!", "Stunned", "[amount]" damage numbers...) shown over a fighter by FlyingTextManager.
/// Loaded from records|CombatCalloutRecords; the text comes from the localization table (CombatCalloutRecord/id/text).
/// </summary>
public class CombatCalloutRecord : BaseRecord<CombatCalloutRecord>
{
    public LocString text;          ///< Localized text; "[amount]" is replaced by the amount shown
    public Color color;             ///< Color of the flying text
    public bool autoCombine;        ///< Amounts of the same callout queued while no fighter performs are added into one text

    public override void OnCreationComplete()
    {
        text = CreateLocString("text");
    }
}
