/*
 * Fades a full-screen Image in or out of a solid color and registers itself as the single
 * ScreenFade instance. FadeTo and FadeFrom cancel any running fade, set the color while keeping
 * the current alpha, and start a coroutine that steps alpha from one end to the other. The stored
 * enumerator lets CancelFade stop that same coroutine. A console command cancels a fade and clears
 * the screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFade : BehaviourSingleton<ScreenFade>
{
    // Local Fields
    private Color m_color;
    private Image m_image;
    private float m_alpha;
    private IEnumerator m_runningCoroutine;

    public Color color
    {
        get { return m_color; }
        // Keeps the image's present alpha, so a color change alone never shows or hides the
        // overlay.
        set
        {
            m_color = value;
            m_color.a = m_image.color.a;
            m_image.color = m_color;
        }
    }
    public float alpha
    {
        get { return m_alpha; } 
        set
        {
            m_alpha = value;
            m_color.a = m_alpha;
            m_image.color = m_color;
        }
    }

    private void Awake()
    {
        BehaviourSingleton<ScreenFade>.RegisterSingletonInstance(this);
        m_image = gameObject.GetComponent<Image>();
        alpha = 0.0f;
    }

    private void OnDestroy()
    {
        BehaviourSingleton<ScreenFade>.DeregisterSingletonInstance(this);
    }

    public void FadeTo(Color _color, float fadeTime)
    {
        CancelFade();
        color = _color;
        m_runningCoroutine = PerformFade(a1: 0.0f, a2: 1.0f, fadeTime: fadeTime);
        StartCoroutine(m_runningCoroutine);
    }

    public void FadeFrom(Color _color, float fadeTime, float delayTime = 0)
    {
        CancelFade();
        color = _color;
        m_runningCoroutine = PerformFade(a1: 1.0f, a2: 0.0f, fadeTime: fadeTime, delayTime: delayTime);
        StartCoroutine(m_runningCoroutine);
    }

    public void FadeToBlack(float fadeTime)
    {
        Debug.Log("ScreenFade.FadeToBlack():");
        FadeTo(Color.black, fadeTime);
    }

    public void FadeFromBlack(float fadeTime, float delayTime = 0)
    {
        Debug.Log("ScreenFade.FadeFromBlack():");
        FadeFrom(Color.black, fadeTime, delayTime);
    }

    IEnumerator PerformFade(float a1, float a2, float fadeTime, float delayTime = 0)
    {
        // Alpha change per second; for example, 0 to 1 over 2 seconds gives 0.5. With no fade time
        // the loop below is skipped and alpha jumps straight to a2.
        float perSecond = fadeTime > 0.0f ? (a2 - a1) / fadeTime : 0.0f;
        alpha = a1;

        while (delayTime > 0.0f)
        {
            // Uses unscaled time while the game is paused, so delays and fades still finish at
            // time scale zero; otherwise uses scaled time, so slow motion slows them.
            delayTime -= Time.timeScale == 0.0f ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }

        while(fadeTime > 0.0f)
        {
            // Fades faster when timescale is 0 apparently
            float deltaTime = Time.timeScale == 0.0f ? Time.unscaledDeltaTime : Time.deltaTime;
            alpha = alpha + (perSecond * deltaTime);
            fadeTime -= deltaTime;
            yield return null;
        }
        // Snaps to the exact end value, since the summed frame steps can overshoot or fall short.
        alpha = a2;
    }

    public void CancelFade()
    {
        if (m_runningCoroutine != null)
        {
            StopCoroutine(m_runningCoroutine);
            m_runningCoroutine = null;
        }
    }
}

internal class FadeConsoleCommands
{
    [Tilde.ConsoleCommand("end_fade", "Stuck faded to black? Use this!")]
    public static void Command_EndFade(string[] vals)
    {
        if (ScreenFade.Exists)
        {
            ScreenFade.Instance.CancelFade();
            ScreenFade.Instance.alpha = 0.0f;
            Debug.Log("Canceled ScreenFade");
        }
        else
            Debug.Log("Can't find ScreenFade");
    }
}
