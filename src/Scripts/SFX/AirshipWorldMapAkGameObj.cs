using UnityEngine;

/* AirshipWorldMapAkGameObj
	A world map version of the Wwise game object class. This game object
 does some extra work to fit into the world map's scale, so it won't break when passing
 values to the Wwise sound engine.
*/
public class AirshipWorldMapAkGameObj : AkGameObj
{	
	public override Vector3 GetPosition()
	{
		// This uses the same divisor as AirshipWorldMapAkAudioListener. Keep the two in step.
		return (base.GetPosition()/15.0f);
	}
}
