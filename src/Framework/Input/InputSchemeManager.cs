/*
 * Decides each frame which Rewired controller-map categories are enabled. It combines schemes
 * turned off until they are turned back on, schemes suppressed for the current frame by priority,
 * a MonoBehaviour that suppresses schemes while it stays active, and a debug switch. Callers
 * record suppression requests during a frame; Update then computes the active set, enables or
 * disables each map whose category name equals a scheme's enum name, and clears the per-frame
 * requests. Initialize must run first, because Update does nothing until a Rewired player is set.
 * AreSchemesOn answers against the set suppressed in the last Update, not the requests made so far
 * this frame.
 */
namespace BC
{
    using System;
    using UnityEngine;

    public class InputSchemeManager : Singleton<InputSchemeManager>
    {
        // suppression priorities (SuppressSchemes / SuppressAllSchemesExcept): a higher layer wins for the frame
        public static class Layer
        {
            /// <summary>
            /// Ranks above the default priority 0, so a SuppressAllSchemesExcept call made with it
            /// replaces ordinary suppression requests made earlier in the same frame.
            /// </summary>
            public const int Debug = 100;
        }

        /// <summary>
        /// Starts with every bit set, so the set computed by the Update inside Initialize differs
        /// from it (Menus and Misc are turned off there) and the maps get applied on that first
        /// call.
        /// </summary>
        private InputSchemeType m_currentActiveSchemes = ((InputSchemeType) (-1));
        private InputSchemeType m_disabledSchemes;
        private bool m_forceRefresh;
        private InputSchemeType m_lastFrameSuppressedSchemes;
        /// <summary>
        /// Priority of the strongest suppression request accepted this frame; -1 means none, so the
        /// first request at priority 0 or above is always accepted.
        /// </summary>
        private int m_allSupressedSchemesPriority;
        /// <summary>
        /// While non-null, its schemes replace the per-frame suppressed set in Update, and
        /// AreSchemesOn returns false for every query.
        /// </summary>
        private MonoBehaviour m_inputSuppressor;
        private InputSchemeType m_inputSuppressorSchemes;
        private bool m_suppressGameInput;
        private InputSchemeType m_suppressedSchemes;
        private bool m_debugSuppressGameInput;

        public InputSchemeManager()
        {
            // The static array of enum values is refilled on each construction; Update and the
            // console command both walk it.
            inputSchemeTypes = Enum.GetValues(typeof(InputSchemeType));
            this.m_allSupressedSchemesPriority = -1;
            this.m_suppressedSchemes = InputSchemeType.None;
            this.m_lastFrameSuppressedSchemes = InputSchemeType.None;
            this.m_disabledSchemes = InputSchemeType.None;
            this.m_inputSuppressor = null;
            this.m_inputSuppressorSchemes = InputSchemeType.None;
            this.m_debugSuppressGameInput = false;
        }

        public bool AreSchemesOn(InputSchemeType schemes)
        {
            // Ignores schemes turned off with TurnOffSchemes; even an empty mask returns false
            // while a suppressor or the debug switch is set.
            return (!this.m_debugSuppressGameInput && ((this.m_inputSuppressor == null) && ((this.m_lastFrameSuppressedSchemes & schemes) == 0)));
        }

        private void ResetToDefaultInput()
        {
            this.m_suppressedSchemes = InputSchemeType.None;
        }

        public void ForceRefresh()
        {
            this.m_forceRefresh = true;
        }

        public void Initialize(Rewired.Player input)
        {
            this.playerInput = input;
            this.TurnOffSchemes(InputSchemeType.Menus | InputSchemeType.Misc);
            this.ResetToDefaultInput();
            this.Update();
        }

        public void TurnOffSchemes(InputSchemeType schemes)
        {
            // Stays in force across frames until TurnOnSchemes clears the same bits; Update
            // subtracts it when building the active set.
            this.m_disabledSchemes |= schemes;
        }

        public void TurnOnSchemes(InputSchemeType schemes)
        {
            this.m_disabledSchemes &= ~schemes;
        }

        public void SuppressAllSchemesExcept(InputSchemeType schemes, int priority = 0)
        {
            // Strictly greater, so an equal-priority request after another suppression is ignored.
            // Example: after SuppressSchemes(Misc, 0), SuppressAllSchemesExcept(Menus, 0) does
            // nothing, but with Layer.Debug it replaces the set with every bit except Menus.
            if (priority > this.m_allSupressedSchemesPriority)
            {
                this.m_suppressedSchemes = ~schemes;
                this.m_allSupressedSchemesPriority = priority;
            }
        }

        public void SuppressSchemes(InputSchemeType schemes, int priority = 0)
        {
            // Greater or equal, so requests at the same priority accumulate and a lower one is
            // dropped. Example: after SuppressAllSchemesExcept(Menus, Layer.Debug),
            // SuppressSchemes(Menus, 0) is ignored, while SuppressSchemes(Menus, Layer.Debug)
            // suppresses Menus too.
            if (priority >= this.m_allSupressedSchemesPriority)
            {
                this.m_suppressedSchemes |= schemes;
                this.m_allSupressedSchemesPriority = priority;
            }
        }

        public void StartSuppressingSchemes(MonoBehaviour suppressor, InputSchemeType schemes)
        {
            // Replaces any earlier suppressor; Update drops it once the component is no longer
            // active and enabled.
            this.m_inputSuppressor = suppressor;
            this.m_inputSuppressorSchemes = schemes;
        }

        public void EndSuppressAllSchemes()
        {
            this.m_inputSuppressor = null;
        }

        public void Update()
        {
            if (this.playerInput != null)
            {
                // The debug switch suppresses every bit and skips the suppressor check, so neither
                // the suppressor nor per-frame requests matter while it is on.
                if (this.m_debugSuppressGameInput)
                {
                    this.m_suppressedSchemes = (InputSchemeType) (-1);
                }
                else
                {
                    if ((this.m_inputSuppressor != null) && !this.m_inputSuppressor.isActiveAndEnabled)
                    {
                        this.m_inputSuppressor = null;
                    }
                    if (this.m_inputSuppressor != null)
                    {
                        this.m_suppressedSchemes = this.m_inputSuppressorSchemes;
                    }
                }
                // The Debug bit follows the global debug-keys flag every frame, overriding all
                // suppression above, including the debug switch.
                if (Singleton<GlobalVars>.Instance.debugKeys)
                {
                    this.m_suppressedSchemes &= ~InputSchemeType.Debug;
                }
                else
                {
                    this.m_suppressedSchemes |= InputSchemeType.Debug;
                }
                // Active set is all bits minus suppressed minus disabled. Example: with Menus and
                // Misc disabled and only Debug suppressed, every other bit stays active.
                InputSchemeType newActiveSchemes = (InputSchemeType) (((-1 & ~(int) this.m_suppressedSchemes) & ~(int) this.m_disabledSchemes));
                // Maps are rewritten only when the set changes or ForceRefresh was called, so a
                // change in joystick presence alone has no effect until ForceRefresh runs.
                if ((this.m_currentActiveSchemes != newActiveSchemes) || this.m_forceRefresh)
                {
                    bool joystickConnected = this.playerInput.controllers.GetController(Rewired.ControllerType.Joystick, 0) != null;
                    foreach (InputSchemeType schemeType in inputSchemeTypes)
                    {
                        bool enabled = (schemeType & newActiveSchemes) != 0;
                        foreach (Rewired.ControllerMap map in this.playerInput.controllers.maps.GetAllMapsInCategory(schemeType.ToString()))
                        {
                            // With the global flag on and the first joystick connected, keyboard
                            // maps stay off even in active schemes, except in the Debug category.
                            bool disableKeyboardMap = (((Singleton<GlobalVars>.Instance.disableNonDebugKeyboardIfJoypad && (map.controllerType == Rewired.ControllerType.Keyboard)) && joystickConnected) && (schemeType != InputSchemeType.Debug));
                            map.enabled = enabled && !disableKeyboardMap;
                        }
                    }
                    this.m_currentActiveSchemes = newActiveSchemes;
                    this.m_forceRefresh = false;
                }
                // Clearing the priority and suppressed set here makes each suppression call last
                // one Update, so callers must repeat them every frame.
                this.m_allSupressedSchemesPriority = -1;
                this.m_lastFrameSuppressedSchemes = this.m_suppressedSchemes;
                this.ResetToDefaultInput();
            }
        }

        [Tilde.ConsoleCommand("print_input_schemes", "prints the input schemes currently enabled")]
        public static void Command_PrintInputSchemes(string[] vals)
        {
            // Lists the scheme values whose bits overlap the last applied active set, plus the
            // suppressor if one is registered.
            string str = "Enabled schemes:\n";
            foreach (InputSchemeType type in inputSchemeTypes)
            {
                if ((type & Singleton<InputSchemeManager>.Instance.activeSchemes) != 0)
                {
                    str = str + type + "\n";
                }
            }
            if (Singleton<InputSchemeManager>.Instance.m_inputSuppressor != null)
            {
                str = str + "INPUT SUPPRESSOR: " + Singleton<InputSchemeManager>.Instance.m_inputSuppressor + "\n";
            }
            UnityEngine.Debug.Log(str);
        }

        private Rewired.Player playerInput { get; set; }

        public static Array inputSchemeTypes { get; private set; }

        public InputSchemeType activeSchemes
        {
            get
            {
                return this.m_currentActiveSchemes;
            }
        }

        public bool debugSuppressGameInput
        {
            get
            {
                return this.m_debugSuppressGameInput;
            }
            set
            {
                if (this.m_debugSuppressGameInput != value)
                {
                    this.m_debugSuppressGameInput = value;
                }
            }
        }
    }
}
