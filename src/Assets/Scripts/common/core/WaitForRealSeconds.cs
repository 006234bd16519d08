/*
 * Coroutine yield that waits for a number of seconds on unscaled time, so it still finishes while
 * Time.timeScale is 0.
 */
using UnityEngine;


public class WaitForRealSeconds : CustomYieldInstruction
{
	// actual "customyieldinstruction"
	public override bool keepWaiting
	{
		get
		{
			return Time.unscaledTime < endTime;
		}
	}
	
	
	private float endTime { get; set; }
	
	
	public WaitForRealSeconds ( float seconds )
	{
		endTime = Time.unscaledTime + seconds;
	}
}
