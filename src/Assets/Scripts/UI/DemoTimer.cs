/*
 * Counts down and shows the remaining demo play time while demo mode is on outside the main menu.
 * ResetTimer loads the limit in seconds, for example 15 minutes gives 900. Update counts down in
 * unscaled time, so pauses do not stop it, and flags "runningOut" under 120 seconds. When
 * disabled, Update clears the label.
 */
using UnityEngine;
using TMPro;

namespace BC
{
    public class DemoTimer : UIBehaviourSingleton<DemoTimer>
    {
        LocString demoTimeLocStr { get; set; }
        TextMeshProUGUI label { get; set; }
        Animator animator { get; set; }
        float timer { get; set; }

        protected override void Awake()
        {
            base.Awake();
            RegisterSingletonInstance(this);

            demoTimeLocStr = new LocString("Global/demoTime");
            label = GetComponent<TextMeshProUGUI>();
            animator = GetComponent<Animator>();
        }

        protected override void OnDestroy()
        {
            DeregisterSingletonInstance(this);
            base.OnDestroy();
        }

        public void ResetTimer()
        {
            timer = Singleton<GlobalVars>.Instance.demoTimerMinutes * 60;
        }

        void Update()
        {
            if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.MainMenu
                || !Singleton<GlobalVars>.Instance.demoMode
                || Singleton<GlobalVars>.Instance.demoTimerMinutes <= 0)
            {
                // The label is cleared only when it is not already blank.
                if (!label.text.Blank())
                {
                    label.text = string.Empty;
                }

                animator.SetBool("runningOut", false);
                return;
            }

            // Clamped at 0; until ResetTimer is called, timer starts at 0.
            timer = Mathf.Max(timer - Time.unscaledDeltaTime, 0);
            label.text = demoTimeLocStr.Format(Singleton<Localization>.Instance.GetTimestamp((int)timer));
            animator.SetBool("runningOut", timer < 120);
        }
    }
}
