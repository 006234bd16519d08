/*
 * Shows a dialogue bubble over a fighter during combat. Each LateUpdate points the base bubble at
 * the combat UI canvas and the combat camera when those exist. UpdateData resolves which fighter
 * the current line belongs to, either from the line's own fighter reference or by record id among
 * the battle's fighters. The target position is then taken from that fighter's head node, shifted
 * by the record's speech offset. The x offset is mirrored for fighters modelled on the right.
 * Bubbles start hidden.
 */
using UnityEngine;

namespace BC
{
    public class CombatSpeechBubble : DialogueSpeechBubble
    {
        public CombatDialogueBubbleLine line => m_line as CombatDialogueBubbleLine;

        private CombatFighter m_fighter;

        protected override void Awake()
        {
            base.Awake();
            gameObject.SetActive(value: false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_fighter = null;
        }

        /// <summary>
        /// The canvas and camera are refreshed every frame before the base positioning runs, so the
        /// bubble uses them as soon as those singletons exist.
        /// </summary>
        protected override void LateUpdate()
        {
            if (UIBehaviourSingleton<CombatUI>.Exists)
            {
                canvasRect = UIBehaviourSingleton<CombatUI>.Instance.rectTransform;
            }
            if (CombatCamera.Exists)
            {
                viewportCamera = CombatCamera.Instance.camera;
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
            m_fighter = null;
        }

        /// <summary>
        /// This returns the first fighter whose record id matches, or null when there is no match.
        /// </summary>
        private CombatFighter FindFighterById(string id)
        {
            return BehaviourSingleton<BattleManager>.Instance.GetFighters().Find(f => f.record.id == id);
        }

        protected override void UpdateData()
        {
            base.UpdateData();
            if (m_line != null)
            {
                CombatDialogueBubbleLine combatDialogueBubbleLine = line;
                CombatFighter combatFighter = null;
                // A direct fighter reference on the line takes precedence over looking the fighter
                // up by id.
                if (combatDialogueBubbleLine.fighter != null)
                {
                    combatFighter = combatDialogueBubbleLine.fighter;
                }
                else
                {
                    combatFighter = FindFighterById(combatDialogueBubbleLine.fighterId);
                }
                if (m_fighter != combatFighter)
                {
                    m_fighter = combatFighter;
                }
            }

        }

        protected override void AddOffset(ref Vector2 viewportPoint)
        {
            if (m_fighter != null)
            {
                // For a fighter modelled on the right, the x offset is negated. An offset of
                // (0.05, 0.1) moves that bubble 0.05 left and 0.1 up, while it moves a
                // left-modelled fighter's bubble 0.05 right.
                viewportPoint.x += m_fighter.record.combatSpeechOffset.x * ((!m_fighter.record.modelledOnRight) ? 1 : (-1));
                viewportPoint.y += m_fighter.record.combatSpeechOffset.y;
            }
        }

        protected override void CalculateTargetPosition()
        {
            // Without a fighter, the base calculation only runs in debug mode; otherwise the
            // target is left unchanged.
            if (m_fighter != null)
            {
                CalculateTargetPositionFromWorldPos(m_fighter.headNode.transform.position);
            }
            else if (m_showDebug)
            {
                base.CalculateTargetPosition();
            }
        }
    }
}
