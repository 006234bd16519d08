/*
 * Each frame, adds an AkAudioListener to this object if it has none. The new listener gets
 * listenerId, but later changes to listenerId do not reach an existing listener.
 */
using UnityEngine;

[AddComponentMenu("Wwise/AkAudioListenerCreator")]
public class AkAudioListenerCreator : MonoBehaviour
{
	public int listenerId;

	private void Update()
	{
		AkAudioListener akAudioListener = base.gameObject.GetComponent<AkAudioListener>();
		if (akAudioListener == null)
		{
			base.gameObject.AddComponent<AkAudioListener>();
			akAudioListener = base.gameObject.GetComponent<AkAudioListener>();
			akAudioListener.listenerId = this.listenerId;
		}
	}
}
