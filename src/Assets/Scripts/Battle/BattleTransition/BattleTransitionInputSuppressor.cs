/*
 * Each frame while it exists, suppresses the BigBook UI and the airship pause menu.
 */
using UnityEngine;

namespace BC
{
    public class BattleTransitionInputSuppressor : MonoBehaviour
    {
        void Update()
        {
            BigBookUI.Instance.Suppress();
            AirshipUIManager.Instance.SuppressPauseMenu();
        }
    }
}
