using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
    /// <summary>
    /// The party panel of the world map: one WorldMapHeroUI per party hero, with the hero that walks the map
    /// selected. Clicking a living hero makes it the walking hero (WorldMapPlayer.SetFighter); WorldMapPlayer tells
    /// the panel when it switches hero itself (SetSelectedFighter with notifyPlayer false).
    /// </summary>
    public class WorldMapPartyUI : UIBehaviourSingleton<WorldMapPartyUI>
    {
        private List<WorldMapHeroUI> m_heroUIs = new List<WorldMapHeroUI>();
        private FighterStats m_selectedFighter;

        protected override void Awake()
        {
            base.Awake();

            UIBehaviourSingleton<WorldMapPartyUI>.RegisterSingletonInstance(this);

            // Includes inactive children; panel order in the hierarchy is party order.
            m_heroUIs.AddRange(GetComponentsInChildren<WorldMapHeroUI>(true));
            foreach (WorldMapHeroUI heroUI in m_heroUIs)
            {
                // Per-iteration copy captured by the click listener.
                WorldMapHeroUI clickedUI = heroUI;
                heroUI.onClicked.AddListener(() => { OnHeroClicked(clickedUI); });
            }
        }

        protected override void Start()
        {
            base.Start();

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("partyChanged", OnPartyChanged);

            RefreshHeroes();
        }

        protected override void OnDestroy()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("partyChanged", OnPartyChanged);

            UIBehaviourSingleton<WorldMapPartyUI>.DeregisterSingletonInstance(this);

            base.OnDestroy();
        }

        public bool IsShown()
        {
            return gameObject.activeSelf;
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);

            if (show)
            {
                RefreshHeroes();
            }
        }

        /// <summary>
        /// Puts the current party heroes on the hero panels.
        /// </summary>
        public void RefreshHeroes()
        {
            List<FighterStats> heroes = Singleton<GameState>.Instance.GetPartyHeroes();

            for (int i = 0; i < m_heroUIs.Count; i++)
            {
                // Panels past the party size get null and hide; heroes past the panel count get no
                // panel.
                m_heroUIs[i].SetFighter((heroes != null && i < heroes.Count) ? heroes[i] : null);
            }

            UpdateSelection();
        }

        /// <summary>
        /// Marks fighter as the walking hero; with notifyPlayer the world map player switches to that hero too.
        /// </summary>
        public void SetSelectedFighter(FighterStats fighter, bool notifyPlayer)
        {
            m_selectedFighter = fighter;
            UpdateSelection();

            // WorldMapPlayer passes false when it switched hero itself, so the two never call each
            // other back.
            if (notifyPlayer && fighter != null && BehaviourSingleton<WorldMapPlayer>.Exists)
            {
                BehaviourSingleton<WorldMapPlayer>.Instance.SetFighter(fighter);
            }
        }

        /// <summary>
        /// Selects the first living hero of the panel.
        /// </summary>
        public void SelectFirstSelectableFighter(bool notifyPlayer)
        {
            // With no living hero nothing is selected and the old selection stays.
            foreach (WorldMapHeroUI heroUI in m_heroUIs)
            {
                if (heroUI.fighter != null && heroUI.fighter.IsAlive())
                {
                    SetSelectedFighter(heroUI.fighter, notifyPlayer);
                    return;
                }
            }
        }

        private void OnHeroClicked(WorldMapHeroUI heroUI)
        {
            // Dead or empty panels ignore clicks.
            if (heroUI.fighter != null && heroUI.fighter.IsAlive())
            {
                SetSelectedFighter(heroUI.fighter, true);
            }
        }

        private void OnPartyChanged(GenericContainer data)
        {
            RefreshHeroes();
        }

        private void UpdateSelection()
        {
            foreach (WorldMapHeroUI heroUI in m_heroUIs)
            {
                // Compared by reference; a null selection clears every panel.
                bool selected = m_selectedFighter != null && heroUI.fighter == m_selectedFighter;
                // Assigns only on a change, because setting selected to true fires the press
                // trigger.
                if (heroUI.selected != selected)
                {
                    heroUI.selected = selected;
                }
            }
        }
    }
}
