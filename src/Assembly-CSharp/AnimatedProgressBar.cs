/*
 * A progress bar that animates changes using a second background bar. Setting value records the
 * previous displayed value and the time, then UpdateDelayedValue decides which bar shows the new
 * value and which shows the lagging one. After a short delay, Update slides delayedValue toward
 * the new value. m_bgProgressBar must be assigned, because max and every refresh write to it.
 */
using UnityEngine;

public class AnimatedProgressBar : ProgressBar
{
    [SerializeField]
    private Color m_positivePreviewColor;
    [SerializeField]
    private Color m_negativePreviewColor;
    [SerializeField]
    private ProgressBar m_bgProgressBar = null;

    private float lastUpdateTime = 0;
    /// <summary>
    /// True while the lagging value has not yet caught up with the latest value.
    /// </summary>
    public bool animationBusy { get { return !(actualValue == delayedValue); } }

    public override float max {
        set {
            base.max = value;
            m_bgProgressBar.max = value;
        }
    }

    public override float value {
        set {
            if (actualValue != value) {
                // The animation restarts from the current lagging value, so interrupting it
                // mid-slide continues from where it was.
                lastDelayedValue = delayedValue;
                actualValue = value;
                lastUpdateTime = Time.time;
                UpdateDelayedValue();
            }
        }
    }

    public override float percent {
        set {
            // percent is a fraction of max: 0.5 with a max of 200 sets value to 100.
            float newValue = value * max;
            this.value = newValue;
        }
    }

    private float updateDelayTime = 0.3f;
    private float updateLerpTime = 0.5f;
    private float lastDelayedValue = 1f;
    private float delayedValue = 1f;
    private float actualValue = 1f;



    private void UpdateDelayedValue() {
        // On a decrease, the main bar drops at once while the background, in the negative color,
        // shrinks from the old value. On an increase, the background jumps to the target in the
        // positive color while the main bar grows.
        if (actualValue < delayedValue) {
            base.value = actualValue;
            m_bgProgressBar.color = m_negativePreviewColor;
            m_bgProgressBar.value = delayedValue;
        } else {
            m_bgProgressBar.color = m_positivePreviewColor;
            m_bgProgressBar.value = actualValue;
            base.value = delayedValue;
        }
    }

    private void Update() {
        if (actualValue != delayedValue) {
            if (Slomo.HasTimePassedScaled(lastUpdateTime, updateDelayTime)) { // Delay the update briefly
                // With a 0.3 s delay and a 0.5 s slide, 0.55 s after a change the time is 0.25, so
                // the lagging value sits halfway between its start and the target.
                float time = (Time.time - lastUpdateTime - updateDelayTime);
                delayedValue = time < updateLerpTime
                  ? Mathf.Lerp(lastDelayedValue, actualValue, time / updateLerpTime)
                  : actualValue;
                UpdateDelayedValue();
            }
        }
    }
}
