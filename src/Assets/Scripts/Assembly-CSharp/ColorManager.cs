using UnityEngine;

namespace BC
{
    /// <summary>
    /// 
    /// This class keeps track of game colors. It takes a 
    /// GameColorData object and looks up Unity Color objects 
    /// by id string in its color dictionary. 
    /// 
    /// This component also keeps track of rarity level colors, 
    /// read from the current color data when it is loaded.
    /// 
    /// </summary>
    public class ColorManager : BehaviourSingleton<ColorManager>
    {
        
        [SerializeField]
        private GameColorData defaultColorData;

        private GameColorData m_currentColorData;

        private Color[] m_rarityLevelColors;

        private void Awake()
        {
            RegisterSingletonInstance(this);

            // A new GameColorData is used as the fallback, so m_currentColorData is set before any
            // lookup.
            if (defaultColorData == null)
            {
                defaultColorData = new GameColorData();
            }
            
            LoadColorData(defaultColorData);
        }

        private void OnDestroy()
        {
            DeregisterSingletonInstance(this);
        }

        public void LoadColorData(GameColorData cData)
        {
            m_currentColorData = cData;

            // Rarity colors are cached here and index by (int)ItemRarity, so only values 0 to 4
            // have a slot. Calling this again refreshes them from the new data.
            m_rarityLevelColors = new[]
            {
                GetColor("rarity0"),
                GetColor("rarity1"),
                GetColor("rarity2"),
                GetColor("rarity3"),
                GetColor("rarity4"),
            };
        }

        public Color GetColor(string id)
        {
            // Ids are lower-cased before lookup, so dictionary keys must be stored lower-case.
            // Unknown ids return white.
            if (m_currentColorData.colorDictionary.ContainsKey(id.ToLower()))
            {
                return m_currentColorData.colorDictionary[id.ToLower()];
            }

            return Color.white;
        }
        
        public Color GetPerkCategoryColor(PerkRecord.PerkCategory category)
        {
            // The enum name is appended to "perkcategory" and then lower-cased by GetColor, so its
            // casing does not matter.
            return GetColor(string.Format("perkcategory{0}", category));
        }
        
        public Color GetRarityLevelColor(ItemRarity rarity)
        {
            return m_rarityLevelColors[(int) rarity];
        }
        
    }
}
