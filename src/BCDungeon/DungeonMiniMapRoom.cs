/*
 * Represents one room on the dungeon minimap, and runs in edit mode too. Awake caches the room's
 * button, a transform for each direction's exit node, an exit table starting empty, the highlight
 * object and the "Art" image. SetRoomSprite changes sprite and alpha only when they differ from
 * the stored ones. isCurrent swaps the tint while keeping that alpha and toggles the highlight.
 * SetTile stores the tile data and renames the GameObject after the room.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace BCDungeon
{
    [ExecuteInEditMode]
    class DungeonMiniMapRoom : UIBehaviour
    {
        [SerializeField]
        bool m_isCurrentDebugPreview = false;

        public Dictionary<ECardinalDirection, RectTransform> exitNodes;
        public Dictionary<ECardinalDirection, DungeonMiniMapExit> exits;

        public RectTransform rectTransform { get; private set; }

        public Image roomArt { get; private set; }
        public GameObject currentHighlight { get; private set; }

        public DungeonMiniMapRoomIcons icons { get; set; }

        Sprite m_roomSprite;

        /// <summary>
        /// Tints for the current and other rooms, editable in the inspector.
        /// </summary>
        [SerializeField] Color m_currentRoomColor = "D4D575FF".ToColor();
        [SerializeField] Color m_notCurrentColor = "506362FF".ToColor();

        /// <summary>
        /// Remembered so isCurrent can change the tint without losing the alpha set by
        /// SetRoomSprite.
        /// </summary>
        float currentAlpha = 1.0f;

        public DungeonLayout.TileData tileData { get; private set;}

        public bool isCurrent {
            set {
                var color = value ? m_currentRoomColor : m_notCurrentColor;
                color.a = currentAlpha;
                this.roomArt.color = color;
                currentHighlight.SetActive(value);
            }
        }

        public BC.AirshipButton button { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            button = gameObject.GetComponent<BC.AirshipButton>();

            rectTransform = GetComponent<RectTransform>();

            exits = new Dictionary<ECardinalDirection, DungeonMiniMapExit>();
            exitNodes = new Dictionary<ECardinalDirection, RectTransform>();

            foreach (ECardinalDirection d in System.Enum.GetValues(typeof(ECardinalDirection)))
            {
                // Every direction starts with no exit attached.
                exits.Add (d, null);

                var exitNode = gameObject.FindChildByName(string.Format("{0}_Exit", d.ToString()));

                // A direction without a "{dir}_Exit" child gets a null node.
                exitNodes.Add (d, exitNode != null ? exitNode.GetComponent<RectTransform>() : null);
            }

            this.currentHighlight = this.gameObject.FindChildByName ("currentHighlight");
            // Requires an "Art" child with an Image, since the sprite and colour are applied to
            // it.
            this.roomArt = this.gameObject.FindChildByName("Art").GetComponent<Image> ();
        }

        public void SetRoomSprite(Sprite sprite, float alpha) {
            if (m_roomSprite != sprite)
            {
                m_roomSprite = sprite;
                this.roomArt.sprite = m_roomSprite;
            }

            // Only the alpha channel changes here. For example, going from 1.0 to 0.4 keeps the
            // current tint at 40% opacity.
            if (currentAlpha != alpha)
            {
                currentAlpha = alpha;
                var color = roomArt.color;
                color.a = alpha;
                roomArt.color = color;
            }
        }

        public void SetTile(DungeonLayout.TileData tile)
        {
            tileData = tile;
            // Names the object "Minimap_" followed by the tile's room name.
            this.name = string.Format ("Minimap_{0}", tileData.roomName);
        }
    }
}
