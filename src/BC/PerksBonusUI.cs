/*
 * Shows one perk category's bonus perks against the hero's points in that category. It draws a
 * header with a name and icon, a fill bar with a "points/max" readout, one row per bonus perk and
 * a tick on the bar at each perk's cost. Awake gathers row children named PBonusPerkUI_1, _2 and
 * so on, and forwards their focus and hover as events that carry the row. Populate stores the hero
 * and category and rebuilds everything at once. Ticks are cloned from a hidden template as needed,
 * kept in a pool, and hidden and reused on each rebuild.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BC
{
    public class PerksBonusUI : UIBehaviour
    {
        /// <summary>
        /// The event argument is the row that was focused or hovered, so listeners can read its
        /// perk.
        /// </summary>
        public class BonusPerkFocusEvt : UnityEvent<PerkBonusDescUI> {}
        [HideInInspector] public BonusPerkFocusEvt onFocused = new BonusPerkFocusEvt();
        [HideInInspector] public BonusPerkFocusEvt onHover = new BonusPerkFocusEvt();

        [SerializeField] private GameObject m_tickTemplate;
        bool m_isDirty;
        int m_totalPoints;
        /// <summary>
        /// Pool of cloned ticks; it only grows, and ticks are hidden instead of destroyed.
        /// </summary>
        List<ProgressBarTickUI> m_progressTicks = new List<ProgressBarTickUI>();
        FighterStats m_hero;
        PerkRecord.PerkCategory m_category;
        /// <summary>
        /// Index of the next pooled tick to hand out; ClearVisuals resets it to 0 before each
        /// rebuild.
        /// </summary>
        int m_currentProgressTickIndex;
        
        /// <summary>
        /// Static, so every instance shares one LocString, created by the first Awake.
        /// </summary>
        private static LocString hiddenValueLocStr { get; set; }
        public List<PerkBonusDescUI> perkDescUIs { get; private set; }
        private TextMeshProUGUI categoryName { get; set; }
        private Image categoryIcon { get; set; }
        private ProgressBar progressBar { get; set; }
        private Image progressBarBG { get; set; }
        private TextMeshProUGUI meterPointProgress { get; set; }
        static Color lockedColor = "29211DC6".ToColor();


        protected override void Awake()
        {
            InitLocTerms();
            
            base.Awake();
            perkDescUIs = new List<PerkBonusDescUI>();

            //  Find and initialize our prefabs
            GameObject _uiPrefab;
            // Numbering starts at 1, and the loop stops at the first missing number, so rows _1,
            // _2 and _4 yield only two rows.
            int i = 1;
            while (true)
            {
                _uiPrefab = gameObject.FindChildByName(string.Format("PBonusPerkUI_{0}", i++));
                if (_uiPrefab == null)
                {
                    break;
                }
                var _descComp = _uiPrefab.GetComponent<PerkBonusDescUI>();
                var _button = _uiPrefab.GetComponent<AirshipButton>();
                // _descComp and _button are declared inside the loop, so each lambda captures its
                // own row.
                _button.onFocused.AddListener(() => { onFocused.Invoke(_descComp); });
                // Selection is undone at once, so rows respond to focus and hover but never stay
                // selected.
                _button.onSelected.AddListener(() => { _button.selected = false; });
                _button.onHovering.AddListener(() => { onHover.Invoke(_descComp); });
                perkDescUIs.Add(_descComp);
            }

            

            var _entry = gameObject.FindChildByName("PBonus_CategoryName");
            if (_entry != null)
            {
                categoryName = _entry.GetComponent<TextMeshProUGUI>();
            }

            _entry = gameObject.FindChildByName("PBonusCategoryIcon1");
            if (_entry != null)
            {
                categoryIcon = _entry.GetComponent<Image>();
            }

            _entry = gameObject.FindChildByName("PBonusMeterFill1");
            if (_entry != null)
            {
                progressBar = _entry.GetComponent<ProgressBar>();
            }

            _entry = gameObject.FindChildByName("PBonusMeterBase1");
            if (_entry != null)
            {
                progressBarBG = _entry.GetComponent<Image>();
            }

            _entry = gameObject.FindChildByName("text_PointProgress");
            if (_entry != null)
            {
                meterPointProgress = _entry.GetComponent<TextMeshProUGUI>();
            }

            // The template is hidden so it never shows as a tick itself; its clones also start
            // hidden until used.
            m_tickTemplate.gameObject.SetActive(false);
        }

        private void InitLocTerms()
        {
            if (hiddenValueLocStr == null)
            {
                hiddenValueLocStr = new LocString("Global/hiddenValue");
            }
        }

        public void Populate(FighterStats hero, PerkRecord.PerkCategory category)
        {
            m_hero = hero;
            m_category = category;
            // Rebuilds immediately, so the panel matches the new hero and category when Populate
            // returns.
            UpdateVisual();
        }

        private void ClearVisuals()
        {
            // Ticks are hidden rather than destroyed, so the next rebuild can reuse them without
            // new instantiation.
            foreach(var visual in m_progressTicks)
            {
                visual.gameObject.SetActive(false);
            }
            m_currentProgressTickIndex = 0;
        }

        private void AddProgressTick(PerkInstance perk)
        {
            int cost = perk.record.bonusPointCost;
            bool unlocked = perk.active;

            ProgressBarTickUI curTick = null;
            // Adds a clone when the next index is past the pool. worldPositionStays false keeps
            // the template's local layout under the same parent.
            while (m_currentProgressTickIndex >= m_progressTicks.Count)
            {
                var newTick = Instantiate(m_tickTemplate, m_tickTemplate.transform.parent, false);
                newTick.SetActive(false);
                curTick = newTick.GetComponent<ProgressBarTickUI>();
                m_progressTicks.Add(curTick);
            }

            curTick = m_progressTicks[m_currentProgressTickIndex++];
            curTick.gameObject.SetActive(true);
            var pos = curTick.transform.localPosition;
            // x = bar x + 10 + (bar width − 25) × cost / max. With bar x 0, width 225 and max 20,
            // a cost of 10 gives 10 + 200 × 0.5 = 110, and a cost of 20 gives 210. The float casts
            // stop integer division from flooring cost/max to 0.
            pos.x = progressBar.transform.localPosition.x + 10f + (progressBar.rectTransform.rect.width - 25f) * ((float)cost / (float)m_hero.maxCategoryPerkPoints);

            curTick.transform.localPosition = pos;


            // The tick label is the perk's cost, white when the perk is active and dim otherwise.
            curTick.Set(cost.ToString(), unlocked ? Color.white : lockedColor);
        }

        void UpdateVisual()
        {
            // Clearing first hides ticks left from an earlier category or hero before new ones are
            // placed.
            ClearVisuals();

            //  UI: Name
            if (categoryName != null)
                categoryName.text = Singleton<Localization>.Instance.Get(string.Format("PerkRecord/PerkCategory/{0}", m_category.ToString())).ToUpper();
            
            //  UI: Icon
            if (categoryIcon != null)
            {
                categoryIcon.sprite = CharacterSectionPerks.perkCategorySprites[m_category];
            }

            //  Display perks set within this category (only bonus ones)
            progressBar.color = BehaviourSingleton<ColorManager>.Instance.GetPerkCategoryColor(m_category);
            // The fill is points over max: for example, 6 of 20 gives 0.3.
            progressBar.value = (float)m_hero.perkSelectPoints[m_category] / m_hero.maxCategoryPerkPoints;
            // The readout uses the same numbers as the fill, for example "6/20".
            meterPointProgress.text = m_hero.perkSelectPoints[m_category] + "/" + m_hero.maxCategoryPerkPoints;

            //  Get all Bonus perks in the perk category in question
            var perkList = m_hero.GetAllPerkInstances(m_category, PerkRecord.PerkType.Bonus);

            // Rows past the perk count are hidden. Perks past the row count get neither a row nor
            // a tick, because AddProgressTick runs only inside this loop.
            for (int i = 0; i < perkDescUIs.Count; ++i)
            {
                //  There is a perk for this UI element
                if (i < perkList.Count)
                {
                    perkDescUIs[i].gameObject.SetActive(true);
                    //  A perk that is not learned yet shows a hidden value
                    if(!perkList[i].record.IsLearned(m_hero)){
                        perkDescUIs[i].Populate(perkList[i],
                                      perkList[i].record.bonusPointCost,
                                      hiddenValueLocStr,
                                      perkList[i].record.bonusPointCost == m_hero.maxCategoryPerkPoints,
                                      lockedColor);
                        perkDescUIs[i].button.SetUIEnabled(false);
                    }else if(perkList[i].active){
                        perkDescUIs[i].Populate(perkList[i],
                                      perkList[i].record.bonusPointCost,
                                      perkList[i].record.name,
                                      perkList[i].record.bonusPointCost == m_hero.maxCategoryPerkPoints,
                                      Color.white);
                        perkDescUIs[i].button.SetUIEnabled(true);
                    }else{
                        perkDescUIs[i].Populate(perkList[i],
                                      perkList[i].record.bonusPointCost,
                                      perkList[i].record.name,
                                      perkList[i].record.bonusPointCost == m_hero.maxCategoryPerkPoints,
                                      lockedColor);
                        perkDescUIs[i].button.SetUIEnabled(true);
                    }
                    AddProgressTick(perkList[i]);
                }
                else
                {
                    perkDescUIs[i].gameObject.SetActive(false);
                }
            }
        }

        private void LateUpdate()
        {
            if (m_isDirty)
            {
                UpdateVisual();
                m_isDirty = false;
            }
        }
    }
}
