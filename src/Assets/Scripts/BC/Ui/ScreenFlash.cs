/*
 * Flashes the screen white by ramping an Image's alpha up, holding it, then ramping it down, each
 * step run as a coroutine after the last. The instance registers in Awake, while the image is
 * fetched in Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFlash : BehaviourSingleton<ScreenFlash>
{
    // Unity GameObject Variables
    private Image mImage;
    private float mAlpha;

    public float alpha
    {
        get { return mAlpha; } 
        set
        {
            mAlpha = value;
            // The color is always white; only alpha changes.
            mImage.color = new Color(r: 1.0f, g: 1.0f, b: 1.0f, a: mAlpha);
        }
    }

    void Awake()
    {
        BehaviourSingleton<ScreenFlash>.RegisterSingletonInstance(this);
    }

    // Use this for initialization
    void Start()
    {
        mImage = gameObject.GetComponent<Image>();
        alpha = 0;
    }

    private void OnDestroy()
    {
        BehaviourSingleton<ScreenFlash>.DeregisterSingletonInstance(this);
    }
    
    public void Flash(float startTime, float holdTime, float endTime)
    {
        StartCoroutine(PerformFlash(startTime: startTime, holdTime: holdTime, endTime: endTime));
    }

    IEnumerator PerformFlash(float startTime, float holdTime, float endTime)
    {
        // Waiting on each nested coroutine keeps fade in, hold and fade out in sequence.
        yield return StartCoroutine(PerformFade(a1: 0.0f, a2: 1.0f, fadeTime: startTime));
        while (holdTime > 0.0f)
        {
            holdTime -= Time.timeScale == 0.0f ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }
        yield return StartCoroutine(PerformFade(a1: 1.0f, a2: 0.0f, fadeTime: endTime));
    }

    IEnumerator PerformFade(float a1, float a2, float fadeTime)
    {
        // For a fadeTime of zero or less, the loop is skipped and alpha is set straight to a2.
        float perSecond = (a2 - a1) / fadeTime;
        alpha = a1;

        while(fadeTime > 0.0f)
        {
            // Fades faster when timescale is 0 apparently
            float deltaTime = Time.timeScale == 0.0f ? Time.unscaledDeltaTime : Time.deltaTime;
            alpha = alpha + (perSecond * deltaTime);
            fadeTime -= deltaTime;
            yield return null;
        }
        alpha = a2;
    }
}
