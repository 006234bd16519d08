/*
 * Localizes the text of a uGUI Text or TextMeshPro component on the same object. On Start, the
 * component's authored text becomes the lookup key, and each key change or onFontsChanged event
 * resolves that key again through Localization. An inactive object is only marked dirty and
 * refreshes when it is next enabled. If the lookup yields an empty string, the authored text is
 * shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;


namespace BC
{
    // the key used to lookup the localized text - i posit there is likely one of these per UI elem
    public class TextUIHelper : MonoBehaviour
    {
        private string m_key;
        private bool   m_languageDirty;


        public TextUIHelper()
        {
        }


        private string originalText
        {
            get;
            set;
        }


        public string key
        {
            get { return m_key;   }
            // Assigning a key refreshes the text at once, or only marks it dirty while the object
            // is inactive.
            set { m_key = value;
                  OnLanguageChanged( null ); }
        }


        private Text textUI
        {
            get;
            set;
        }


        private TextMeshProUGUI tmpTextUI
        {
            get;
            set;
        }


        /// <summary>
        /// The uGUI Text wins when both components exist; TextMeshPro is written only when Awake
        /// found no Text.
        /// </summary>
        private void SetText( string txt )
        {
            if ( textUI != null )
            {
                textUI.text = txt;
            }
            else if ( tmpTextUI != null )
            {
                tmpTextUI.text = txt;
            }
        }


        private string GetText()
        {
            if ( textUI != null )
            {
                return textUI.text;
            }
            else if ( tmpTextUI != null )
            {
                return tmpTextUI.text;
            }

            return string.Empty;
        }


        private void Awake()
        {
            textUI = GetComponent< Text >();
            tmpTextUI = GetComponent< TextMeshProUGUI >();
        }


        private void Start()
        {
            Singleton< SimpleEventSystem >.Instance.RegisterEventListener( "onFontsChanged", OnLanguageChanged );

            // Captured before the key is set, so originalText keeps the authored string untrimmed
            // as the fallback; only the key drops leading and trailing whitespace.
            originalText = GetText();
            if ( !string.IsNullOrEmpty( originalText ) )
            {
                // just that object
                key = originalText.Trim();
            }
        }


        private void OnEnable()
        {
            if ( m_languageDirty )
            {
                UpdateLanguage();
                m_languageDirty = false;
            }
        }


        private void OnDestroy()
        {
            Singleton< SimpleEventSystem >.Instance.DeregisterEventListener( "onFontsChanged", OnLanguageChanged );
        }


        private void OnLanguageChanged( GenericContainer data )
        {
            // activeInHierarchy is also false under a disabled parent; OnEnable applies the
            // pending update later.
            if ( gameObject.activeInHierarchy )
            {
                UpdateLanguage();
            }
            else
            {
                m_languageDirty = true;
            }
        }


        private void UpdateLanguage()
        {
            string langString = string.Empty;
            if ( !string.IsNullOrEmpty( key ) )
            {
                langString = Singleton< Localization >.Instance.Get( key );
            }

            SetText( string.Empty );
            // Example: a key with no localized entry returns an empty string here, so the authored
            // text is put back.
            if ( langString != string.Empty )
            {
                SetText( langString );
            }
            else
            {
                SetText( originalText );
            }
        }
    }
}
