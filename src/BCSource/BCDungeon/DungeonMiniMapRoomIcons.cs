using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using BC;

namespace BCDungeon
{
	/// <summary>
	///     Displays icons on a dungeon room
	/// </summary>
	public class DungeonMiniMapRoomIcons : UIBehaviour
	{
		protected override void Awake()
		{
			base.Awake();

			debugName = gameObject.FindChildByName("DebugName", true).GetComponent<TextMeshProUGUI>();

			// Cache icons
			icons = new Dictionary<DungeonMiniMapIcon, DungeonMiniMapRoomSingleIcon>();
			
			// Caches one icon per type from the child components; a second child with an
			// already-cached type halts instead of being added.
			foreach (var iconLabel in gameObject.GetComponentsInChildren<DungeonMiniMapRoomSingleIcon>())
			{
				if (icons.ContainsKey(iconLabel.iconType) == false)
				{
					icons.Add(iconLabel.iconType, iconLabel);
				}
				else
				{
					FatalError.Halt("Icons of the same type in DungeonMiniMapRoomIcons! Please make sure to only create one icon of each DungeonMiniMapIcon type.");
				}
			}

			// Find all nodes
			var count = 0;
			nodes = new List<GameObject>();
			// Collects Node-0, Node-1 and so on in order, stopping at the first missing name, so
			// with Node-0, Node-1 and Node-3 only two nodes are kept.
			while (true)
			{
				var name = $"Node-{count++}";
				var node = gameObject.FindChildByName(name, true);

				if (node == null) break;

				nodes.Add(node);
			}
		}

		public void ClearIcons()
		{
			foreach (var icon in icons.Values)
			{
				icon.gameObject.SetActive(false);
			}

			// Resets placement so the next icon made visible lands on Node-0 again.
			m_nodeIndex = 0;
		}

		public void SetVisible(DungeonMiniMapIcon type, bool visible)
		{
			// Types with no cached icon are ignored.
			if (icons.ContainsKey(type))
			{
				icons[type].gameObject.SetActive(visible);

				if (visible)
				{
					// Each visible call takes the next node, so three icons shown after ClearIcons
					// sit on Node-0, Node-1 and Node-2.
					icons[type].transform.position = nodes[m_nodeIndex++].transform.position;
				}
			}
		}

		#region Private Implementation

		private List<GameObject> nodes { get; set; }
		private Dictionary<DungeonMiniMapIcon, DungeonMiniMapRoomSingleIcon> icons { get; set; }
		/// <summary>
		/// Index of the next free node; only ClearIcons resets it.
		/// </summary>
		private int m_nodeIndex;

		#endregion
		
		#region Public properties

		public TextMeshProUGUI debugName { get; private set; }

		#endregion
		
	}
}
