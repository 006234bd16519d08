/*
 * A dungeon speech bubble that follows a world object. UpdateData picks a Transform from the
 * current line, using the line's AI's object if it has one and otherwise the line's own object.
 * CalculateTargetPosition projects that Transform's world position, and AddOffset then shifts the
 * resulting viewport point by the line's offset. Each LateUpdate first refreshes the canvas rect
 * and camera from the dungeon singletons, and both clearing and destruction drop the cached
 * target.
 */
using UnityEngine;
using UnityEngine.UI;

using BCDungeon;

namespace BC
{
    public class DungeonSpeechBubble : DialogueSpeechBubble
    {
        public DungeonDialogueBubbleLine line
        {
            get
            {
                return m_line as DungeonDialogueBubbleLine;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Dropping the cached Transform keeps the destroyed bubble from holding a reference to
            // a scene object.
            m_target = null;
        }

        protected override void LateUpdate()
        {
            // The canvas rect and camera are read again every frame before base.LateUpdate runs,
            // so the bubble follows whichever manager and camera exist at the moment. With no
            // dungeon camera the camera is set to null rather than kept stale.
            if (UIBehaviourSingleton<DungeonDialogueManager>.Exists)
            {
                canvasRect = UIBehaviourSingleton<DungeonDialogueManager>.Instance.rectTransform;
            }

            if (DungeonCamera.Exists)
            {
                viewportCamera = DungeonCamera.Instance.camera;
            }
            else
            {
                viewportCamera = null;
            }

            base.LateUpdate();
        }

        public override void ShowLine(DialogueBubbleLine line)
        {
            base.ShowLine(line);
            AkSoundEngine.PostEvent("dialog_popup", gameObject);
        }

        protected override void ClearInternal()
        {
            base.ClearInternal();
            m_target = null;
        }

        /// <summary>
        /// Walks the dungeon AIs of the current room in order and returns the first one that has a
        /// fighter whose record id equals id. It returns null if no fighter matches.
        /// </summary>
        DungeonAI FindDungeonAIById(string id)
        {
            var dunAIs = DungeonMaster.Instance.currentDungeon.currentRoom.dungeonAIs;
            for (int i = 0; i < dunAIs.Length; ++i)
            {
                var fighter = dunAIs[i]
                    .GetAllFighters()
                    .Find(f => f.record.id == id);
                if (fighter != null)
                {
                    return dunAIs[i];
                }
            }
            return null;
        }

        protected override void UpdateData()
        {
            base.UpdateData();

            if (m_line != null)
            {
                GameObject target = null;
                // The AI's object takes priority over the line's own object when both are set.
                if (line.ai != null)
                {
                    target = line.ai.gameObject;
                }
                else if (line.gameObject != null)
                {
                    target = line.gameObject;
                }

                // The target is only replaced when the new line yields one. A line with neither an
                // AI nor an object keeps the previous target.
                if (target != null && m_target != target.transform)
                {
                    m_target = target.transform;
                }
            }
        }

        protected override void CalculateTargetPosition()
        {
            // In debug mode the base placement is used and the tracked target is ignored. Outside
            // debug mode, with no target, the position is left unchanged.
            if (m_showDebug)
            {
                base.CalculateTargetPosition();
            }
            else if (m_target != null)
            {
                CalculateTargetPositionFromWorldPos(m_target.position);
            }
        }

        protected override void AddOffset(ref Vector2 viewportPoint)
        {
            // The offset is added in viewport units, so 0.1 on x moves the bubble a tenth of the
            // view to the right.
            var offset = line.offset;
            viewportPoint.x += offset.x;
            viewportPoint.y += offset.y;
        }

        private Transform m_target;
    }
}
