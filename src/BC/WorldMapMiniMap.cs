/*
 * Keeps a blink-station list in step with the world map while the overview is open. Show records
 * the open time, activates the object and rebuilds the list from the active blink stations of
 * WorldMap.current, one button per station whose listener captures that node. Hide and
 * OnDestinationSelected close it again, and Update polls the minimap key. IsShown needs both
 * m_shown and the object's active flag, so a panel deactivated elsewhere counts as closed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
    /// <summary>
    /// The world map overview opened with the minimap key or at a blink station. It lists the blink stations the party
    /// has activated; when opened for teleporting, picking one blinks the party there (WorldMapPlayer.BlinkToNode).
    /// Back (or the minimap key again) closes it.
    /// </summary>
    public class WorldMapMiniMap : UIBehaviourSingleton<WorldMapMiniMap>
    {
        /// <summary>
        /// Set by Show and cleared by Hide; IsShown also requires the object to be active.
        /// </summary>
        private bool m_shown;
        private bool m_canTeleport;
        private float m_showTime;
        /// <summary>
        /// Rebuilt on each Show and emptied on Hide, so it only holds nodes while the overview is
        /// open.
        /// </summary>
        private List<MapNode> m_destinations = new List<MapNode>();

        private AirshipUIRoot uiRoot { get; set; }
        private AirshipButtonGroup destinationsGroup { get; set; }
        private Rewired.Player playerInput { get; set; }

        protected override void Awake()
        {
            base.Awake();

            UIBehaviourSingleton<WorldMapMiniMap>.RegisterSingletonInstance(this);

            uiRoot = GetComponent<AirshipUIRoot>();

            // The destinations group is optional: without it PopulateDestinations still fills
            // m_destinations but builds no buttons.
            GameObject go = gameObject.FindChildByName("BlinkStationGroup", true);
            if (go != null)
            {
                destinationsGroup = go.GetComponent<AirshipButtonGroup>();
            }
        }

        protected override void Start()
        {
            base.Start();

            playerInput = Rewired.ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);

            if (uiRoot != null)
            {
                uiRoot.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, Hide);
            }

            // If Show already ran before Start, m_shown keeps the overview open; otherwise it
            // starts hidden.
            if (!IsShown())
            {
                gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            UIBehaviourSingleton<WorldMapMiniMap>.DeregisterSingletonInstance(this);

            base.OnDestroy();
        }

        public bool IsShown()
        {
            return m_shown && gameObject.activeSelf;
        }

        /// <summary>
        /// Opens the overview; with canTeleport the listed blink stations can be travelled to.
        /// </summary>
        public void Show(bool canTeleport)
        {
            m_shown = true;
            m_canTeleport = canTeleport;
            // Unscaled time is unaffected by Time.timeScale; Update compares against it to ignore
            // the key press that opened the overview.
            m_showTime = Time.unscaledTime;

            gameObject.SetActive(true);
            // Rebuilt on every Show, so stations activated since the last opening appear.
            PopulateDestinations();

            if (uiRoot != null)
            {
                uiRoot.TakeFocus();
            }
        }

        private void Hide()
        {
            m_shown = false;
            m_destinations.Clear();
            gameObject.SetActive(false);
        }

        private void PopulateDestinations()
        {
            m_destinations.Clear();

            if (WorldMap.current != null)
            {
                foreach (MapNode node in WorldMap.current.mapNodes)
                {
                    if (node != null && node.isBlinkStationActive)
                    {
                        m_destinations.Add(node);
                    }
                }
            }

            if (destinationsGroup == null)
            {
                return;
            }

            destinationsGroup.Clear();
            foreach (MapNode node in m_destinations)
            {
                // A null button stops the list early; the remaining stations get no button but
                // stay in m_destinations.
                AirshipButton button = destinationsGroup.AddButton(null);
                if (button == null)
                {
                    break;
                }

                TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>(true);
                if (label != null)
                {
                    // Falls back to the GameObject name when the node has no sublocation name.
                    label.text = node.sublocationName ?? node.name;
                }

                // Each listener captures its own node through this local.
                MapNode destination = node;
                // Buttons look disabled when opened without teleporting or for the node the player
                // stands on; OnDestinationSelected repeats the same check, so clicking such a
                // button does nothing.
                button.drawAsDisabled = !m_canTeleport || destination.playerOnNode;
                button.onSelected.AddListener(() => { OnDestinationSelected(destination); });
            }
        }

        private void OnDestinationSelected(MapNode node)
        {
            if (!m_canTeleport || node.playerOnNode)
            {
                return;
            }

            // Hiding first also clears m_destinations before the blink starts.
            Hide();

            if (BehaviourSingleton<WorldMapPlayer>.Exists)
            {
                BehaviourSingleton<WorldMapPlayer>.Instance.BlinkToNode(node);
            }
        }

        /// <summary>
        /// Back is handled by the uiRoot callback registered in Start; the minimap key is polled
        /// here instead.
        /// </summary>
        private void Update()
        {
            // the key that opened it closes it, from the next frame on
            if (IsShown() && playerInput != null && Time.unscaledTime > m_showTime && playerInput.GetButtonDown(RewiredConsts.Action.Toggle_Minimap))
            {
                Hide();
            }
        }
    }
}
