using UnityEngine;
using UnityEngine.Events;
using EnumerableExtension;

public class WwiseTriggers : MonoBehaviour
{
	public WwiseTriggers()
	{}


    public void CallWwiseEvent( string eventName )
    {
        AkSoundEngine.PostEvent( eventName, gameObject );
    }
}
