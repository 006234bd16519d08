/*
 * Holds template widgets assigned in the inspector (a button, a checkbox, a selector and a command
 * bar) and exposes each one through a read-only property for other menu code.
 */
using UnityEngine;

namespace BC
{
    public class MenuTemplate : MonoBehaviour
    {
        // UIButton Templates
        [SerializeField] private AirshipButton m_buttonTemplate = null;
        /// <summary>
        /// The checkbox template has the same AirshipButton type as the plain button.
        /// </summary>
        [SerializeField] private AirshipButton m_checkboxTemplate = null;
        [SerializeField] private AirshipUISelector m_selectorTemplate = null;
        [SerializeField] private CommandButtonBar m_commandBar = null;

        public AirshipButton buttonTemplate { get { return m_buttonTemplate; } }
        public AirshipButton checkboxTemplate { get { return m_checkboxTemplate; } }
        public AirshipUISelector selectorTemplate { get { return m_selectorTemplate; } }
        public CommandButtonBar commandBar { get { return m_commandBar; } }
    }
}
