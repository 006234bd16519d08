/*
 * Starts a one-off shake of the current dungeon camera with the serialized settings when the
 * object starts.
 */
using UnityEngine;

public class DungeonCameraShakeEffect : MonoBehaviour
{
	public float shake = 0.3f;
	public float shakeAmount = 0.2f;
	public float decreaseFactor = 1f;

	private void Start() {
		DungeonCamera.Instance.Shake(shake, shakeAmount, decreaseFactor);
	}
}
