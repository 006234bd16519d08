/*
 * Turns on the world map camera's color effect at a 0.7 blend as the night setting, then finishes
 * at once.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Set worldmap to night.")]
    public class SetWorldMapNight : FsmStateAction
    {
        public override void OnEnter()
        {
            WorldMapCamera worldCam = WorldMap.current.camera;
            worldCam.colorEffect.enabled = true;
            worldCam.colorEffect.BlendAmount = 0.7f;

            Finish();
        }
    }
}
