/*
 * Builds a rich-text sprite tag from the integer value of the enum.
 */
namespace BC
{
    public class BCInlineSpriteManager
    {
        public static string SpriteStringFor(BCInlineSprite sprite)
        {
            return "<sprite=" + ((int)sprite) + ">";
        }
    }
}
