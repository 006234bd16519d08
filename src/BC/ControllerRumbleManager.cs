/*
 * Turns camera shake events into controller vibration that fades out over time. The two shake
 * handlers scale the event's shake amount and pass it to Rumble, which only ever raises the
 * pending left and right motor strengths. Each Update sends those strengths to every
 * vibration-capable joystick of the current player, then lowers them at a fixed rate. When the
 * strengths reach zero, or rumble is switched off, or the active controller is not a joystick, the
 * motors are stopped once and the pending strengths are cleared.
 */
using Rewired;
using UnityEngine;
using BC;

namespace BC
{
    // This manages the controller rumble.
    public class ControllerRumbleManager : BehaviourSingleton<ControllerRumbleManager>
    {
        const float COMBAT_CAMERA_RUMBLE_MULTIPLIER = 10.0f;
        const float CAMERA_RUMBLE_MULTIPLIER = 2.0f;
        //
        // Adjust these values to make the rumble attenuate faster / slower.
        //
        const float RUMBLE_DECREASE_FACTOR = 6.5f; 

        const float PS4_RUMBLE_MULTIPLIER = 255; // PlayStation4 control expects values from 0-255, while Rewired expects them from 0-1.0f 

        float m_shakeTime = 0.0f;
        float m_currentLeftRumble = 0.0f;
        float m_currentRightRumble = 0.0f;
        /// <summary>
        /// True while vibration has been sent to the joysticks, so that ClearRumble runs only once
        /// after rumble stops.
        /// </summary>
        bool m_rumbleEnabled;

        private Player playerInput { get; set; }

    	void Awake()
    	{
    		BehaviourSingleton<ControllerRumbleManager>.RegisterSingletonInstance(this);
    	}
    	
    	void Start()
        {
            // Looked up once in Start, so the current player id in GlobalVars must already be set
            // by then; Update and ClearRumble both read this player.
            playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("cameraShake", OnCameraShake);
    		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("combatCameraShake", OnCombatCameraShake);
        }

    	void OnDestroy()
    	{
    		playerInput = null;

    		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("cameraShake", OnCameraShake);
    		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("combatCameraShake", OnCombatCameraShake);

    		BehaviourSingleton<ControllerRumbleManager>.DeregisterSingletonInstance(this);
    	}

        void OnCombatCameraShake(GenericContainer data)
        {
            float shakeAmount;

            if (data.Get("shakeAmount", out shakeAmount))
            {
                // Combat shakes are scaled five times harder than ordinary ones: a shake amount of
                // 0.05 becomes 0.5 here but only 0.1 in OnCameraShake.
                Rumble(shakeAmount * COMBAT_CAMERA_RUMBLE_MULTIPLIER, shakeAmount * COMBAT_CAMERA_RUMBLE_MULTIPLIER);
            }
        }

        void OnCameraShake(GenericContainer data)
        {
            float shakeAmount;

            if (data.Get("shakeAmount", out shakeAmount))
            {
                Rumble(shakeAmount * CAMERA_RUMBLE_MULTIPLIER, shakeAmount * CAMERA_RUMBLE_MULTIPLIER);
            }
        }

        public void Rumble(float leftMotorValue, float rightMotorValue)
        {
            // Keeps the stronger value so a weak event never cuts a strong rumble short: with 0.8
            // pending, a call with 0.3 leaves 0.8.
            if (m_currentLeftRumble < leftMotorValue)
            {
                m_currentLeftRumble = leftMotorValue;
            }

            if (m_currentRightRumble < rightMotorValue)
            {
                m_currentRightRumble = rightMotorValue;
            }
        }

        public void Update()
        {
            if ((m_currentLeftRumble > 0 || m_currentRightRumble > 0) &&
                Singleton<GlobalVars>.Instance.rumbleEnabled && Singleton<AirshipUIManager>.Instance.GetCurrentControllerType() == ControllerType.Joystick)
            {
                m_rumbleEnabled = true;
                foreach (Joystick joystick in playerInput.controllers.Joysticks)
                {
                    if (!joystick.supportsVibration) 
                        continue;
                    
                    joystick.SetVibration(m_currentLeftRumble, m_currentRightRumble);
                }

                // Linear decay in unscaled time, so rumble still fades while the game is paused: a
                // strength of 1.0 reaches 0 after about 1 / 6.5 ≈ 0.15 seconds.
                m_currentLeftRumble = Mathf.Max(0, m_currentLeftRumble - RUMBLE_DECREASE_FACTOR * Time.unscaledDeltaTime);
                m_currentRightRumble = Mathf.Max(0, m_currentRightRumble - RUMBLE_DECREASE_FACTOR * Time.unscaledDeltaTime);
            }  
            else
            {
                // Stops the motors only if vibration was sent before. The pending values are
                // zeroed even when rumble is disabled, so queued shakes do not burst out once it
                // is enabled again.
                if (m_rumbleEnabled)
                    ClearRumble();
                
                m_currentLeftRumble = 0;
                m_currentRightRumble = 0;
            }
        }
             
        public void ClearRumble()
        {
            m_rumbleEnabled = false;
            foreach (Joystick joystick in playerInput.controllers.Joysticks)
            {
                if (!joystick.supportsVibration) 
                    continue;
                
                joystick.StopVibration();
            }

            m_currentLeftRumble = 0;
            m_currentRightRumble = 0;
        }
    }
}
