/*
 * One on-screen toast. Awake looks up the label, icon images, backing images and the rarity and
 * cross-out markers by child name, so ToastManager can fill them. Play then runs the toast's
 * lifetime.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using BC;
using TMPro;

public class ToastManagerListEntry : UIBehaviour
{
    public TextMeshProUGUI label { get; private set; }
    public Image iconImage { get; private set; }
    public Image overlayImage { get; private set; }
    public Image backingImage { get; private set; }

    public Image bg { get; private set; }
    public Image bgRim { get; private set; }

    public GameObject rarity { get; private set; }
    public GameObject crossOut { get; private set; }

    Animator m_animator;

    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<Animator>();
        iconImage = gameObject.FindChildByName("ToastIcon_main", true).GetComponent<Image>();
        overlayImage = gameObject.FindChildByName("ToastIcon_overlay", true).GetComponent<Image>();
        backingImage = gameObject.FindChildByName("ToastIcon_backing", true).GetComponent<Image>();
        bg = gameObject.FindChildByName("ToastBackingBase", true).GetComponent<Image>();
        bgRim = gameObject.FindChildByName("ToastBackingRim", true).GetComponent<Image>();
        label = gameObject.FindChildByName("TextMesh_ToastMessage", true).GetComponent<TextMeshProUGUI>();
        rarity = gameObject.FindChildByName("rarity", true);
        crossOut = gameObject.FindChildByName("CrossOut", true);
    }

    public void Play()
    {
        StartCoroutine(_play());
    }

    /// <summary>
    /// Waits 6 seconds of real time, fires the animator's "Close" trigger, waits 1 more second,
    /// then destroys the toast. Using realtimeSinceStartup keeps this timing unaffected by the time
    /// scale.
    /// </summary>
    IEnumerator _play()
    {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + 6.0f)
        {
            yield return null;
        }

        m_animator.SetTrigger("Close");

        start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + 1.0f)
        {
            yield return null;
        }

        Destroy(gameObject);
    }

    protected override void OnDisable()
    {
        // Disabling the entry destroys it, including when a parent is deactivated. Deactivating
        // its GameObject also stops the coroutine, so a hidden toast does not linger
        // half-finished.
        if (gameObject != null)
        {
            Destroy(gameObject);
        }        
    }
}
