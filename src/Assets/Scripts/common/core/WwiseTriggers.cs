/*
 * Posts a named AkSoundEngine event with this GameObject as the emitter.
 */
using UnityEngine;
using UnityEngine.Events;

public class WwiseTriggers : MonoBehaviour
{
	public WwiseTriggers()
	{}


    public void CallWwiseEvent( string eventName )
    {
        AkSoundEngine.PostEvent( eventName, gameObject );
    }
}
