/*
 * Queues short notification toasts and shows them one at a time, at least m_minTimeBetween seconds
 * of unscaled time apart. Each toast is a clone of an inactive template entry, placed under a
 * parent that can be swapped. The AddEntry overloads, ShowItemToast and ShowQuestKillToast all
 * build a Toast record and enqueue it, unless the global hideUI flag is set, in which case the
 * toast is dropped. Update turns each dequeued record into a ToastManagerListEntry, and combat
 * shatter events destroy the visible ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BC;
using TMPro;

public class ToastManager : UIBehaviourSingleton<ToastManager>
{
    /// <summary>
    /// Static, so the first instance's Awake builds the LocString and later instances reuse it.
    /// </summary>
    private static LocString targetKilledLocStr { get; set; }

    private static Color defaultToastColor = "3C2B14FF".ToColor();
    private static Color defaultToastRimColor = "6D471AFF".ToColor();

    // private class containing all data needed to build/activate/deactivate a toast.
    private class Toast
    {
        public string text { get; set; }
        public Sprite icon { get; set; }
        public Sprite overlayIcon { get; set; }
        public Color bgColor { get; set; }
        public Color rimColor { get; set; }
        public string sound { get; set; }
        public bool showRarity { get; set; }
        public bool showCrossOut { get; set; }
    }
    
    // Queue of toast entries containing the data needed to generate each new entry.
    private Queue<Toast> queue { get; set; }

    private ResourceRef<Sprite> goldSprite { get; set; }
    private ResourceRef<Sprite> shadowCoinSprite { get; set; }
    private ResourceRef<Sprite> infoSprite { get; set; }

    private Transform defaultToastsParent { get; set; }
    private Transform currentToastsParent { get; set; }

    // Template for toast entries
    [SerializeField] ToastManagerListEntry m_templateListEntry;

    private float m_timeSinceLastToast = 0f;
    public float m_minTimeBetween = 0.6f;

    protected override void Awake()
    {
        base.Awake();
        if(targetKilledLocStr == null) {
            targetKilledLocStr = new LocString("Toast/BeastmasterTargetKilled");
        }
        RegisterSingletonInstance(this);

        // Hiding the template keeps it off screen, and the clones made from it start inactive
        // until Update activates them.
        m_templateListEntry.gameObject.SetActive(false);
        // Toasts go under the template's own parent unless SwapToastsParent redirects them.
        defaultToastsParent = m_templateListEntry.transform.parent;
        currentToastsParent = defaultToastsParent;

        queue = new Queue<Toast>();
    }

    protected override void Start()
    {
        // Each sprite is AddRef'd here. The getters below return null until the ResourceRef
        // reports it loaded.
        goldSprite = ResourceSystem.Instance.Load<Sprite>("item_icons|UI_InventoryIcon_CoinPile2");
        goldSprite.AddRef();

        shadowCoinSprite = ResourceSystem.Instance.Load<Sprite>("item_icons|UI_CoinMock_2");
        shadowCoinSprite.AddRef();

        infoSprite = ResourceSystem.Instance.Load<Sprite>("item_icons|UI_InventoryIcon_Lore1");
        infoSprite.AddRef();

        SimpleEventSystem.Instance.RegisterEventListener("combatShatterStart", OnCombatShatterStart);
    }

    protected override void OnDestroy()
    {
        DeregisterSingletonInstance(this);
        SimpleEventSystem.Instance.DeregisterEventListener("combatShatterStart", OnCombatShatterStart);
        base.OnDestroy();
    }

    private void OnCombatShatterStart(GenericContainer data)
    {
        ClearAllToasts();
    }

    public void ClearAllToasts()
    {
        // Only active entries are collected, which leaves the inactive template alone. Entries
        // under a parent other than the current one are not touched.
        foreach (var toastManagerListEntry in currentToastsParent.GetComponentsInChildren<ToastManagerListEntry>(false)) {
            Destroy(toastManagerListEntry.gameObject);
        }
    }

    /// <summary>
    /// Only later toasts go under newParent; toasts already shown stay where they are.
    /// </summary>
    public void SwapToastsParent(Transform newParent)
    {
        currentToastsParent = newParent;
    }

    public void ResetToastsParent()
    {
        currentToastsParent = defaultToastsParent;
    }

    public Sprite GetGoldSprite()
    {
        return goldSprite.isLoaded ? goldSprite.asset : null;
    }

    public Sprite GetShadowCoinSprite()
    {
        return shadowCoinSprite.isLoaded ? shadowCoinSprite.asset : null;
    }

    public Sprite GetInfoSprite()
    {
        return infoSprite.isLoaded ? infoSprite.asset : null;
    }

    private void AddEntryInternal(Toast t)
    {
        if (!GlobalVars.Instance.hideUI) {
            queue.Enqueue(t);
        }
    }

    /// <summary>
    /// Builds the Toast from loose fields, so showRarity and showCrossOut keep their default false.
    /// </summary>
    private void AddEntryInternal(Sprite icon, Sprite overlayIcon, string text, Color bgColor, Color rimColor, string sound)
    {
        if (!GlobalVars.Instance.hideUI) {
            Toast t = new Toast();
            t.text = text;
            t.icon = icon;
            t.overlayIcon = overlayIcon;
            t.bgColor = bgColor;
            t.rimColor = rimColor;
            t.sound = sound;
            AddEntryInternal(t);
        }
    }

    public void AddEntry(Sprite icon, Sprite overlayIcon, string text, Color bgColor, Color rimColor, string sound = null)
    {
        AddEntryInternal(icon, overlayIcon, text, bgColor, rimColor, sound);
    }

    public void AddEntry(Sprite icon, string text, Color bgColor, Color rimColor, string sound = null)
    {
        AddEntryInternal(icon, null, text, bgColor, rimColor, sound);
    }

    public void AddEntry(Sprite icon, Sprite overlayIcon, string text, string sound = null)
    {
        AddEntryInternal(icon, overlayIcon, text, defaultToastColor, defaultToastRimColor, sound);
    }

    public void AddEntry(Sprite icon, string text, string sound = null)
    {
        AddEntryInternal(icon, null, text, defaultToastColor, defaultToastRimColor, sound);
    }

    public void ShowItemToast(ItemInstance itemInstance, int totalToAdd)
    {
        Color color = Color.clear;
        // With totalToAdd 3 and an item named Potion, this reads "+3x Potion".
        string text = string.Format("+{0}x {1}", totalToAdd, itemInstance.record.name);
        // Quest items take the quest colour, and other items above Rarity0 take their rarity
        // colour. Color.clear means neither, which falls back to the default colours below.
        if (itemInstance.record.type == ItemRecord.Type.Quest)
        {
            color = ColorManager.Instance.GetColor("questitemcolor");
        }
        else if (itemInstance.rarity != ItemRarity.Rarity0)
        {
            color = itemInstance.GetRarityLevelColor();
        }

        Sprite overlayIcon = null;
        if (itemInstance.enchantment != null)
        {
            overlayIcon = itemInstance.enchantment.record.icon;
        }

        Toast t = new Toast();
        t.text = text;
        t.icon = itemInstance.record.icon;
        t.overlayIcon = overlayIcon;
        // A chosen colour fills both the background and the rim, unlike the default pair.
        t.bgColor = color != Color.clear ? color : defaultToastColor;
        t.rimColor = color != Color.clear ? color : defaultToastRimColor;
        t.sound = itemInstance.record.itemSound;
        // The rarity marker appears from Rarity3 upward.
        t.showRarity = itemInstance.rarity >= ItemRarity.Rarity3;
        AddEntryInternal(t);
    }

    public void ShowQuestKillToast(BeastmasterQuestRecord questRecord)
    {
        // Queues one crossed-out toast per non-null portrait, so up to two, both with the same
        // text. With no portraits, nothing is queued.
        string text = targetKilledLocStr.Format(questRecord.title);

        if (questRecord.portrait1 != null) {
            Toast t = new Toast();
            t.text = text;
            t.icon = questRecord.portrait1;
            t.overlayIcon = null;
            t.bgColor = defaultToastColor;
            t.rimColor = defaultToastRimColor;
            t.sound = null;
            t.showRarity = false;
            t.showCrossOut = true;
            AddEntryInternal(t);
        }

        if (questRecord.portrait2 != null) {
            Toast t = new Toast();
            t.text = text;
            t.icon = questRecord.portrait2;
            t.overlayIcon = null;
            t.bgColor = defaultToastColor;
            t.rimColor = defaultToastRimColor;
            t.sound = null;
            t.showRarity = false;
            t.showCrossOut = true;
            AddEntryInternal(t);
        }
    }

    // Once the minimum interval has passed, pop the oldest toast entry and generate a new toast entry
    void Update()
    {
        // The timer keeps growing while the queue is empty, so after a quiet spell the next toast
        // appears on the next frame. The timer resets only when a toast is shown.
        m_timeSinceLastToast += Time.unscaledDeltaTime;

        if (m_timeSinceLastToast > m_minTimeBetween)
        {
            if (queue.Count > 0)
            {
                m_timeSinceLastToast = 0f;

                Toast t = queue.Dequeue();

                ToastManagerListEntry newEntry = Instantiate(m_templateListEntry, currentToastsParent, false);
                // The clone must be activated before its fields are used, because its Awake, which
                // looks up the label, images and marker objects, runs only once it is active.
                newEntry.gameObject.SetActive(true);

                newEntry.label.text = t.text;
                newEntry.iconImage.sprite = t.icon;

                newEntry.overlayImage.sprite = t.overlayIcon;
                newEntry.overlayImage.gameObject.SetActive(t.overlayIcon != null);

                newEntry.bg.color = t.bgColor;
                newEntry.bgRim.color = t.rimColor;

                newEntry.rarity.SetActive(t.showRarity);
                newEntry.crossOut.SetActive(t.showCrossOut);

                newEntry.Play();

                // A null sound plays nothing. A sound event is posted on the new entry's object.
                if (t.sound != null)
                    AkSoundEngine.PostEvent(t.sound, newEntry.gameObject);
            }
        }
    }
}
