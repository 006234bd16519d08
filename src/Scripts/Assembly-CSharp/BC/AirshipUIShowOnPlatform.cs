/*
 * Sets its own object's active state each time it is enabled, from the serialized platform value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


namespace BC
{
    [AddComponentMenu("Airship/AirshipUIShowOnPlatform")]
    public class AirshipUIShowOnPlatform : UIBehaviour {

        public enum EPlatform 
        {
            Win = 0,
            Mac,
            Linux,
            XboxOne,
            PS4,
            Switch
        }
        public EPlatform platform;
  
        protected override void OnEnable() 
        {
            base.OnEnable();

            bool visible = false;
            // Only Win yields true; any other value deactivates the object from inside its own
            // OnEnable.
            visible = platform == EPlatform.Win;

            gameObject.SetActive (visible);
        }
    }
}
