/*
 * Shows a saving icon while the game saves. Listeners for the saveStart and saveComplete events,
 * registered in Start, drive a small state machine that Update advances using unscaled time, so
 * the timing is not affected by time scale. Start then deactivates the object, but the listeners
 * stay registered, so OnStartSave can reactivate it. Once active, Update runs, plays the hide
 * animation after the minimum show time, and deactivates the object again after a further delay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BC
{
    public class SaveIndicator : UIBehaviourSingleton<SaveIndicator>
    {
        // the minimum amount of time to show that the game is saving, otherwise the player doesn't have time to know what's happening
        const float MinShowSaveTime = 2f;

        // the amount of time after a save end is received to actually hide this because it's a flash icon
        const float TimeToClearSave = 2f;

        Animator animator { get; set; }

        [SerializeField]
        GameObject m_saveIcon;

        enum SaveIndicatorState
        {
            Hidden,
            Saving,
            WaitingToEnd,
            Hiding
        }
        /// <summary>
        /// Hidden goes to Saving on saveStart, and Saving goes to WaitingToEnd on saveComplete.
        /// WaitingToEnd goes to Hiding once the minimum show time has passed, and Hiding goes to
        /// Hidden after TimeToClearSave more seconds.
        /// </summary>
        SaveIndicatorState m_state;
        float m_startSaveTime;
        float m_endSaveTime;

        protected override void Awake()
        {
            base.Awake();
            RegisterSingletonInstance(this);

            animator = m_saveIcon.GetComponent<Animator>();
        }

        protected override void Start()
        {
            base.Start();
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("saveStart", OnStartSave);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("saveComplete", OnEndSave);
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            DeregisterSingletonInstance(this);

            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("saveStart", OnStartSave);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("saveComplete", OnEndSave);

            base.OnDestroy();
        }

        void OnStartSave(GenericContainer data)
        {
            // A save that starts while the icon is hiding puts it back into Saving and restarts
            // the minimum show time.
            m_state = SaveIndicatorState.Saving;
            m_startSaveTime = Time.unscaledTime;
            gameObject.SetActive(true);
            if (animator != null)
            {
                animator.SetBool("Show", true);
            }
        }

        void OnEndSave(GenericContainer data)
        {
            m_state = SaveIndicatorState.WaitingToEnd;
            m_endSaveTime = Time.unscaledTime;
        }

        bool MinShowSaveTimePassed()
        {
            // Example: a save that starts at 10.0 keeps the icon up until after 12.0, even if
            // saveComplete arrives at 10.3.
            return this.m_startSaveTime + MinShowSaveTime < Time.unscaledTime;
        }

        bool TimeToClearSaveTimePassed()
        {
            return this.m_endSaveTime + TimeToClearSave < Time.unscaledTime;
        }

        void Update()
        {
            switch (m_state)
            {
                case SaveIndicatorState.Hidden:
                    break;
                case SaveIndicatorState.Saving:
                    break;
                case SaveIndicatorState.WaitingToEnd:
                    if (MinShowSaveTimePassed())
                    {
                        m_state = SaveIndicatorState.Hiding;
                        // The clear delay now counts from when the hide animation starts. For
                        // example, a hide started at 12.0 deactivates the object after 14.0.
                        m_endSaveTime = Time.unscaledTime; // want to restart this counter
                        if (animator != null)
                        {
                            animator.SetBool("Show", false);
                        }
                    }
                    break;
                case SaveIndicatorState.Hiding:
                    if (TimeToClearSaveTimePassed())
                    {
                        m_state = SaveIndicatorState.Hidden;
                        gameObject.SetActive(false);
                    }
                    break;
            }
        }
    }
}
