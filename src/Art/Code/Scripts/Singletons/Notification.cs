/*
 * Singleton on-screen text that shows a message at full opacity and then fades it out. Set
 * restarts the message's age, and Update advances it with unscaled time, so time-scale changes do
 * not slow it. Alpha runs from 1 to 0 over half a second after the fade start age.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notification : BehaviourSingleton<Notification>
{
	  private Text mNotificationText;

    private float mNotificationAge;
    private float mNotificationStartFadeAge = 2.0f;

    private void Awake()
	  {
		  BehaviourSingleton<Notification>.RegisterSingletonInstance(this);
	  }

	  private void Start()
	  {
		  this.mNotificationText = this.gameObject.GetComponent<Text>();
		  this.mNotificationText.text = string.Empty;
	  }

	  private void OnDestroy()
	  {
		  BehaviourSingleton<Notification>.DeregisterSingletonInstance(this);
	  }

	  private void Update()
	  {
      mNotificationAge += Time.unscaledDeltaTime;

      Color color = mNotificationText.color;
      // For example, with Set's default of 2.5 the text is opaque until 2.5 seconds, alpha 0.5 at
      // 2.75, and zero after 3.0.
      float fadeTime = mNotificationStartFadeAge + 0.5f;

      if (mNotificationAge > mNotificationStartFadeAge && mNotificationAge < fadeTime)
      {
        color.a = Mathf.Lerp(1.0f, 0.0f, (mNotificationAge - mNotificationStartFadeAge) / (fadeTime - mNotificationStartFadeAge));
      }
      else if (mNotificationAge > fadeTime)
      {
        color.a = 0.0f;
      }
      else
      {
        color.a = 1;
      }

      mNotificationText.color = color;
	  }

    public void Set(string text, float timeBeforeFade = 2.5f)
    {
      mNotificationText.text = text;
      mNotificationAge = 0;
      mNotificationStartFadeAge = timeBeforeFade;
    }

    public void Clear()
    {
      // Skipped until Start has fetched the Text; restores the 2-second default fade start.
      if (mNotificationText != null)
      {
        mNotificationText.text = string.Empty;
        mNotificationAge = 0;
        mNotificationStartFadeAge = 2.0f;
      }
    }
}
