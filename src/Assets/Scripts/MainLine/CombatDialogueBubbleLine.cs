/*
 * Extends a dialogue bubble line with a fighter id, a fighter reference and a death override flag.
 */
namespace BC
{
	public class CombatDialogueBubbleLine : DialogueBubbleLine
	{
		public string fighterId;
		public CombatFighter fighter;
		public bool overrideDeath;
	}
}
