/*
 * Holds a room choice with critical-path bounds clamped to 0..1; the max setter also clamps to the
 * current min, so set min first.
 */
using UnityEngine;

namespace BCDungeon
{
	public class DungeonRoomSpawnInfo
	{
		public DungeonRoomParams roomParams;

		private float m_minBound;

		private float m_maxBound;

		public EValidRoomPlacement roomPlacement;

		public float minPercentageOfCriticalPath
		{
			get
			{
				return m_minBound;
			}
			set
			{
				m_minBound = Mathf.Min(Mathf.Max(0f, value), 1f);
			}
		}

		public float maxPercentageOfCriticalPath
		{
			get
			{
				return m_maxBound;
			}
			set
			{
				m_maxBound = Mathf.Min(Mathf.Max(m_minBound, value), 1f);
			}
		}
	}
}
