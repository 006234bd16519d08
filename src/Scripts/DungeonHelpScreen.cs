/*
 * Declares a dungeon help screen that adds nothing to HelpScreenBase.
 */
using UnityEngine;

namespace BC {
	public class DungeonHelpScreen : HelpScreenBase<DungeonHelpScreen> {
	}
}
