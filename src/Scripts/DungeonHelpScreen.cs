using UnityEngine;

namespace GALDALIA {
	public class DungeonHelpScreen : HelpScreenBase<DungeonHelpScreen> {
	}
}
