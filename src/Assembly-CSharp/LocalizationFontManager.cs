using UnityEngine;
using TMPro;

namespace BC
{
    /// <summary>
    /// Swaps the fallback font of the game's text fonts to the one of the current language (FontRecord: e.g. the
    /// Cyrillic, Korean, Japanese or Chinese glyphs), so that every text can draw that language.
    /// Initialize (after the records are loaded) asks for the font of the current language; each language change
    /// (Localization's "languageChanged") asks for the new one. fontsLoaded is false until that font is loaded and
    /// put in front of the fallback list of every loaded font asset.
    /// </summary>
    public class LocalizationFontManager : Singleton<LocalizationFontManager>
    {
        private bool m_initialized;
        private bool m_fontsLoaded;
        private bool m_loadRequested;
        private FontRecord m_wantedFontRecord;
        private TMP_FontAsset m_appliedFallbackFont;
        private ResourceRef<TMP_FontAsset> m_appliedFallbackFontRef;

        public bool fontsLoaded
        {
            get
            {
                if (!m_fontsLoaded)
                {
                    TryApplyWantedFont();
                }
                return m_fontsLoaded;
            }
        }

        public void Initialize()
        {
            if (m_initialized)
            {
                return;
            }
            m_initialized = true;

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("languageChanged", OnLanguageChanged);

            SwitchToLanguage(Singleton<Localization>.Instance.GetLanguage());
        }

        private void OnLanguageChanged(GenericContainer data)
        {
            SwitchToLanguage(Singleton<Localization>.Instance.GetLanguage());
        }

        private void SwitchToLanguage(Localization.Language language)
        {
            FontRecord record = null;
            if (FontRecord.LanguageCache != null)
            {
                FontRecord.LanguageCache.TryGetValue(language, out record);
            }

            // one reference is held on the font asked for, and kept on it while it is applied
            if (record != m_wantedFontRecord)
            {
                if (HasFont(m_wantedFontRecord) && m_wantedFontRecord.fallbackFont != m_appliedFallbackFontRef)
                {
                    m_wantedFontRecord.fallbackFont.Release();
                }

                m_wantedFontRecord = record;

                if (HasFont(m_wantedFontRecord) && m_wantedFontRecord.fallbackFont != m_appliedFallbackFontRef)
                {
                    m_wantedFontRecord.fallbackFont.AddRef();
                }
            }

            m_loadRequested = false;
            m_fontsLoaded = false;
            TryApplyWantedFont();
        }

        private static bool HasFont(FontRecord record)
        {
            return record != null && record.fallbackFont != null && !record.fallbackFont.isBlank;
        }

        private void TryApplyWantedFont()
        {
            if (!m_initialized)
            {
                return;
            }

            ResourceRef<TMP_FontAsset> fontRef = HasFont(m_wantedFontRecord) ? m_wantedFontRecord.fallbackFont : null;

            if (fontRef != null && !fontRef.isLoaded)
            {
                // wait for a load in progress, ask for one if nobody did, and give up on a font that cannot be loaded
                if (fontRef.isLoading || Singleton<ResourceSystem>.Instance.isLoading)
                {
                    return;
                }
                if (!m_loadRequested)
                {
                    m_loadRequested = true;
                    Singleton<ResourceSystem>.Instance.RequestLoads();
                    return;
                }

                Debug.LogWarningFormat("LocalizationFontManager: could not load font '{0}' for {1}", fontRef.debugName, m_wantedFontRecord.language);
                fontRef = null;
            }

            ApplyFallbackFont(fontRef);
            m_fontsLoaded = true;
        }

        private void ApplyFallbackFont(ResourceRef<TMP_FontAsset> fontRef)
        {
            TMP_FontAsset fallbackFont = fontRef != null ? fontRef.asset : null;

            if (fallbackFont != m_appliedFallbackFont)
            {
                foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                {
                    if (font == fallbackFont || font == m_appliedFallbackFont || font.fallbackFontAssets == null)
                    {
                        continue;
                    }

                    if (m_appliedFallbackFont != null)
                    {
                        font.fallbackFontAssets.Remove(m_appliedFallbackFont);
                    }
                    if (fallbackFont != null && !font.fallbackFontAssets.Contains(fallbackFont))
                    {
                        font.fallbackFontAssets.Insert(0, fallbackFont);
                    }
                }
            }

            // the font of the previous language is no longer needed
            if (m_appliedFallbackFontRef != null && m_appliedFallbackFontRef != fontRef)
            {
                m_appliedFallbackFontRef.Release();
            }

            m_appliedFallbackFont = fallbackFont;
            m_appliedFallbackFontRef = fontRef;
        }
    }
}
