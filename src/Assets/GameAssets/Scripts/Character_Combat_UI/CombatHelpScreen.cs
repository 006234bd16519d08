/*
 * An empty subclass that takes all behavior from HelpScreenBase, typed with itself.
 */
namespace BC
{
    public class CombatHelpScreen : HelpScreenBase<CombatHelpScreen>
    {
    }
}
