/*
 * On Start, asks the shared ScreenFlash instance to flash once using the three durations set in
 * the inspector.
 */
using UnityEngine;

public class ScreenFlashEffect : MonoBehaviour
{
    public float startTime = 1.0f;
    public float holdTime = 1.0f;
    public float endTime = 1.0f;  

	void Start ()
	{        
        BehaviourSingleton<ScreenFlash>.Instance.Flash(startTime, holdTime, endTime);
  	}  
}
