/*
 * Holds inspector-set data only: a minimum station level and a list of crafting station types,
 * both exposed read-only. Nothing in this class acts on them.
 */
using UnityEngine;

namespace BC
{
	public class CraftingStationEffectToggler : MonoBehaviour
	{
		[SerializeField]
		int m_minStationLevelToShow;

		[SerializeField]
		ECraftingStationType[] m_craftingStationTypes = new ECraftingStationType[0];

		public ECraftingStationType[] craftingStationTypes
		{
			get { return m_craftingStationTypes; }
		}

		public int minStationLevelToShow
		{
			get { return m_minStationLevelToShow; }
		}
	}
}
