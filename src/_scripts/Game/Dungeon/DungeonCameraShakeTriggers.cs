/*
 * Fixed shake presets for events to call, each forwarding to the current DungeonCamera, which must
 * exist.
 */
using UnityEngine;

public class DungeonCameraShakeTriggers : MonoBehaviour {

	public void MediumCameraShake() {
		DungeonCamera.Instance.Shake(0.3f, 0.2f, 1f);
	}

	/// <summary>
	/// The slow decay of 0.1 per second keeps this weak shake going for about one second.
	/// </summary>
	public void MediumLongCameraShake() {
		DungeonCamera.Instance.Shake(0.1f, 0.1f, 0.1f);
	}

	public void HeavyCameraShake() {
		DungeonCamera.Instance.Shake(0.5f, 0.5f, 1f);
	}

	public void LightCameraShake() {
		DungeonCamera.Instance.Shake(0.15f, 0.1f, 1f);
	}
}
