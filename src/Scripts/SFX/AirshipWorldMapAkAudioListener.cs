using UnityEngine;

/* AirshipWorldMapAkAudioListener
	A world map version of the Wwise listener class. This listener does some 
 extra work to consider the world map scale, so it won't break when passing audio results to the
 Wwise sound engine.
*/
[AddComponentMenu("Airship/AirshipWorldMapAkAudioListener")]
public class AirshipWorldMapAkAudioListener : MonoBehaviour
{
	public int listenerId = 0;

	private Vector3 m_Position;
	private Vector3 m_Top;
	private Vector3 m_Front;
	
	public Vector3 GetPosition()
	{
		// Dividing by 15 maps world map scale to sound engine units. This must match the divisor
		// in AirshipWorldMapAkGameObj, or distances disagree.
		return this.transform.position/15.0f;
	}
	
	void Update()
	{
		Vector3 AuxPosition = GetPosition();
		
		// The first frame always sends a position, because the stored vectors start at zero and
		// forward can never be zero.
		if (m_Position == AuxPosition && m_Front == this.transform.forward && m_Top == this.transform.up)
			return;
						
		m_Position = AuxPosition;
		m_Front = this.transform.forward;
		m_Top = this.transform.up;
		
		// The argument order is front, top, position, then listener id.
		AkSoundEngine.SetListenerPosition( this.transform.forward.x, this.transform.forward.y, this.transform.forward.z, this.transform.up.x, this.transform.up.y, this.transform.up.z, AuxPosition.x, AuxPosition.y, AuxPosition.z, (uint)listenerId );
	}		
}
