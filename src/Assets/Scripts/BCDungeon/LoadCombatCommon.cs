using UnityEngine;

namespace BC
{
	/// <summary>
	/// Runs only once; outside a dungeon it reactivates the common combat objects, and OnDestroy
	/// deactivates them under that same condition.
	/// </summary>
	public class LoadCombatCommon : MonoBehaviour
	{
		bool isInit = false;

		void LateUpdate()
		{
			if (!isInit)
			{
				// only load it if we're in combat
				if (BCDungeon.DungeonMaster.Instance.currentDungeon == null)
				{
					// common objects should be loaded in CombatStartup_I
					CombatCommonManager.current.ActivateCombatCommon();
				}

				isInit = true;
			}
		}

		void OnDestroy()
		{
			// unload the common objects
			if (CombatCommonManager.current != null && BCDungeon.DungeonMaster.Instance.currentDungeon == null)
			{
				CombatCommonManager.current.DeactivateCombatCommon();
			}
		}
	}
}
