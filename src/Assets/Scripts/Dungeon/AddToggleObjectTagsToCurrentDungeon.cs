/*
 * On Start, appends the configured tags to the current dungeon's toggle-tag list, doing nothing
 * when no dungeon is current or the list is empty.
 */
namespace BC
{
	using System.Collections.Generic;
	using UnityEngine;
	using BCDungeon;

	public class AddToggleObjectTagsToCurrentDungeon : MonoBehaviour
	{
		[SerializeField]
		List<string> m_objectTagsToToggle = new List<string>();

		void Start()
		{
			if (DungeonMaster.Instance.currentDungeon != null && m_objectTagsToToggle.Count > 0)
			{
				DungeonMaster.Instance.currentDungeon.m_objectTagsToToggle.AddRange(m_objectTagsToToggle);
			}
		}
	}
}
