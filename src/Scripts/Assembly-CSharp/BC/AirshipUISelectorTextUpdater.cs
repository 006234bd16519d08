/*
 * Shows the current choice of a sibling selector in a text field. It refreshes when the selector's
 * value updates and when fonts change. String choices go through localization and fall back to the
 * raw string when the lookup is blank; other values use ToString. The font listener is registered
 * in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
    [AddComponentMenu("Airship/AirshipUISelectorTextUpdater")]
    [RequireComponent(typeof(AirshipUISelector))]
    public class AirshipUISelectorTextUpdater : UIBehaviour {

        [SerializeField]
        TextMeshProUGUI m_textField;
        AirshipUISelector airshipSelector { get; set; }

        protected override void Awake() 
        {
            base.Awake();
            airshipSelector = GetComponent<AirshipUISelector>();
            airshipSelector.onValueUpdate.AddListener(OnValueUpdate);
        }

        protected override void Start() 
        {
            base.Start();
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFontsChanged", OnLanguageChanged);
            // One refresh at start, so the field shows the initial choice before any change event.
            OnValueUpdate();

        }

        protected override void OnDestroy () 
        {
            base.OnDestroy();
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFontsChanged", OnLanguageChanged);
        }

        void OnValueUpdate() 
        {
            var data = airshipSelector.selectedData;
            // A null choice leaves the previous text in place.
            if (data != null)
            {    
                if (data is string)
                {
                    string un_localized_text = Singleton<Localization>.Instance.Get(data as string);
                    if (un_localized_text.Blank())
                        un_localized_text = data as string;
                    m_textField.text = un_localized_text;
                }
                else
                {
                    m_textField.text = data.ToString();
                }
            }
        }

        void OnLanguageChanged(GenericContainer data) 
        {
            // Cleared before refilling, so with no selected data the field stays empty after a
            // font change.
            m_textField.text = string.Empty;
            OnValueUpdate();
        }
    }
}
