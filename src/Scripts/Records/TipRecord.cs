/*
 * Tip text for the tip panel, optionally shown only under a save flag and tied to a platform
 * control art type. GetText builds the display string, inserting an inline sprite's string when
 * one is set.
 */
namespace BC
{
    /// <summary>
    /// Records and tips/controls that can appear in the TipPanel
    /// </summary>
    public class TipRecord : BaseRecord<TipRecord>
    {
        public string saveFlagNeeded;
        public LocString text;
        public ControlArtType platformSpecific;
        public BCInlineSprite inlineSprite;

        public override void OnCreationComplete()
        {
            base.OnCreationComplete();

            text = CreateLocString("text");
        }

        public string GetText()
        {
            if(inlineSprite != BCInlineSprite.None)
            {
                // The sprite string is passed as the format argument to the localized text.
                return text.Format(BCInlineSpriteManager.SpriteStringFor(inlineSprite));
            }
            return text;
        }
    }
}
