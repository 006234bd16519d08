/*
 * Registers each font record, once its creation completes, in a static table keyed by language, so
 * a language's record and fallback font can be found.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace BC
{
    public class FontRecord : BaseRecord<FontRecord>
    {
        public static Dictionary<Localization.Language, FontRecord> LanguageCache { get; private set; }

        public Localization.Language language;
        public ResourceRef<TMP_FontAsset> fallbackFont;

        public override void OnCreationComplete()
        {
            base.OnCreationComplete();

            if (LanguageCache == null)
                LanguageCache = new Dictionary<Localization.Language, FontRecord>();

            // Dictionary.Add throws on a duplicate key, so at most one font record may use each
            // language.
            LanguageCache.Add(language, this);
        }
    }
}
