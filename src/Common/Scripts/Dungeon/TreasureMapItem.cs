/*
 * Single-use interactable that sets hasTreasureMap on the current dungeon. With no active dungeon,
 * Interact returns false and the item stays usable.
 */
using UnityEngine;
using BCDungeon;

namespace BC
{
	public class TreasureMapItem : MonoBehaviour, IInteractable
	{
		private bool m_isUsed;

		public GameObject visual { get { return this.gameObject; } }

		public bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
		{
			return !m_isUsed;
		}

		public void CancelInteract()
		{
		}

		public bool Interact(DungeonFighter f, SkillInstance si)
		{
			if (DungeonMaster.Instance.currentDungeon != null)
			{
				DungeonMaster.Instance.currentDungeon.hasTreasureMap = true;
				m_isUsed = true;

				return true;
			}

			return false;
		}

		public bool StopInteract()
		{
			return true;
		}
	}
}
