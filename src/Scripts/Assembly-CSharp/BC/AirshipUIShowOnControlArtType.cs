/*
 * Shows or hides every child object based on two conditions: the current control art type must
 * share a flag with the serialized mask, and input prompts must not be disabled. A player input
 * change, or a flip of the disable-prompts setting, marks the component dirty. Update retries the
 * refresh each frame until the application has finished initializing and the UI manager exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


namespace BC
{
    [AddComponentMenu("Airship/AirshipUIShowOnControlArtType")]
    public class AirshipUIShowOnControlArtType : UIBehaviour {

        [HideInInspector]
        public ControlArtType controlArtMask = ControlArtType.GENERIC;

        bool isDirty { get; set; }

		bool m_enabled = true;
        protected override void Awake() 
        {
            base.Awake();
            isDirty = true;
        }

        protected override void Start() 
        {
            base.Start();
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("playerInputChanged", OnPlayerInputChanged);
        }

        protected override void OnDestroy() 
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("playerInputChanged", OnPlayerInputChanged);
        }
        private void OnPlayerInputChanged(GenericContainer data) {
            isDirty = true;
        }

        private void Update() 
        {
			// m_enabled holds the inverse of disableInputPrompts, so equality means the setting
			// flipped since it was last read.
			if (Singleton<GlobalVars>.Instance.disableInputPrompts == m_enabled)
			{
				m_enabled = !Singleton<GlobalVars>.Instance.disableInputPrompts;
				isDirty = true;
			}
			
			if (isDirty)
            {
                // Stays dirty while UpdateVisual returns false, so a refresh attempted too early
                // is retried on later frames.
                isDirty = !UpdateVisual();
            }
        } 
		
		
		bool UpdateVisual() 
		{
            if (!BattleChasersApplication.Instance.initComplete || !Singleton<AirshipUIManager>.Exists)
            {
                return false;
            }
            
            bool show = m_enabled && (controlArtMask & Singleton<AirshipUIManager>.Instance.GetControlArtType()) != 0;
			// Only direct children are toggled; this object stays active, so its Update keeps
			// running.
			for (int idx = 0; idx < transform.childCount; idx++)
			{
				transform.GetChild(idx).gameObject.SetActive(show);
			}

            return true;
        }
    }
}
