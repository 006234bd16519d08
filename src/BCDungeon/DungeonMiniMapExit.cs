/*
 * Controls the minimap marker for a passage between rooms. Awake builds per-direction tables of
 * exit node transforms and neighbour rooms, and records visibility state only for directions that
 * have an "Art_{dir}_Hidden" image. SetExitVisible stores one direction's visibility and alpha,
 * reactivating the object and marking it dirty on change. LateUpdate then applies the change once
 * through UpdateVisible.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace BCDungeon
{
    class DungeonMiniMapExit : UIBehaviour
    {
        public Dictionary<ECardinalDirection, RectTransform> exitNodes { get; private set; }
        public Dictionary<ECardinalDirection, DungeonMiniMapRoom> rooms { get; private set; }

        public RectTransform rectTransform { get; private set; }

        bool m_isDirty = true;

        List<Image> visibleExitArt { get; set; }
        Dictionary<ECardinalDirection, bool> exitsVisible { get; set; }
        Dictionary<ECardinalDirection, float> visibleAlphas { get; set; }

        public void SetExitVisible(ECardinalDirection dir, bool visible, float alpha)
        {
            // dir must be a direction that had hidden art in Awake, because only those are keys in
            // exitsVisible and visibleAlphas. A repeated call with unchanged values does nothing.
            if (exitsVisible[dir] != visible || visibleAlphas[dir] != alpha)
            {
                visibleAlphas[dir] = alpha;
                exitsVisible[dir] = visible;
                // Reactivates the object so LateUpdate runs again, since Unity does not call it on
                // inactive objects.
                gameObject.SetActive(true);
                m_isDirty = true;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            rectTransform = GetComponent<RectTransform>();

            rooms = new Dictionary<ECardinalDirection, DungeonMiniMapRoom>();
            exitNodes = new Dictionary<ECardinalDirection, RectTransform>();
            visibleExitArt = new List<Image>();
            exitsVisible= new Dictionary<ECardinalDirection, bool>();
            visibleAlphas= new Dictionary<ECardinalDirection, float>();

            foreach (ECardinalDirection d in System.Enum.GetValues(typeof(ECardinalDirection)))
            {
                // Each direction starts with no neighbouring room.
                rooms.Add(d, null);

                var exitNode = gameObject.FindChildByName(string.Format("{0}_Exit", d.ToString()));

                exitNodes.Add(d, exitNode != null ? exitNode.GetComponent<RectTransform>() : null);

                var visibilityArt = gameObject.FindChildByName(string.Format("Art_{0}_Hidden", d.ToString()));
                if (visibilityArt != null)
                {
                    // Each tracked direction starts hidden at alpha 0, so the marker stays off
                    // until every tracked direction is made visible.
                    exitsVisible[d] = false;
                    visibleAlphas[d] = 0.0f;
                    visibleExitArt.Add(visibilityArt.GetComponent<Image>());
                }
            }

            var allVisibilityArt = gameObject.FindChildByName("Art_All_Visible");
            if (allVisibilityArt != null)
            {
                // The "Art_All_Visible" image is faded together with the per-direction art.
                visibleExitArt.Add(allVisibilityArt.GetComponent<Image>());
            }
        }

        void UpdateVisible()
        {
            float generalVisibility = 0.0f;
            foreach (var e in exitsVisible.Keys)
            {
                // One hidden direction deactivates the whole marker. Otherwise all art takes the
                // largest alpha: North at 0.5 and South at 0.8 give 0.8. With no tracked
                // directions, the alpha is 0 and the object stays active.
                if (exitsVisible[e] == false)
                {
                    gameObject.SetActive(false);
                    return;
                }
                else
                {
                    generalVisibility = Mathf.Max(generalVisibility, visibleAlphas[e]);
                }
            }

            foreach (var image in visibleExitArt)
            {
                var col = image.color;
                col.a = generalVisibility;

                image.color = col;
            }
            gameObject.SetActive(true);
        }

        void LateUpdate()
        {
            if (m_isDirty)
            {
                UpdateVisible();
                m_isDirty = false;
            }
        }
    }
}
