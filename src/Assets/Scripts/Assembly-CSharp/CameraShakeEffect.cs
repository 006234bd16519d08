/*
 * On Start, asks the combat camera to shake, passing this component's shake, shakeAmount and
 * decreaseFactor values.
 */
using UnityEngine;

public class CameraShakeEffect : MonoBehaviour 
{
		public float shake; 
		public float shakeAmount = 0.7f;
		public float decreaseFactor = 1.0f;

        void Start () 
		{
			
			CombatCamera cameraVal = CombatCamera.Instance.gameObject.GetComponent<CombatCamera>();
			
			cameraVal.Shake(shake, shakeAmount, decreaseFactor);
			
		}
}
