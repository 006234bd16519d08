/*
 * Measures elapsed wall time from a high-resolution Stopwatch timestamp taken at construction or
 * at the last Reset.
 */
using System.Diagnostics;


public class SimpleTimer
{
	public SimpleTimer()
	{
		Reset();
	}

	public double startTime
	{
		get;
		private set;
	}

	public void Reset()
	{
		startTime = GetTimestampSeconds();
	}

	public double elapsedSeconds
	{
		get
		{
			return GetTimestampSeconds() - startTime;
		}
	}

	public int elapsedMS
	{
		get
		{
			return ( int ) ( elapsedSeconds * 1000.0 );
		}
	}

	public void GetElapsed( out int hours, out int minutes, out int seconds )
	{
		// just whole sec
		seconds = ( int ) elapsedSeconds;
		// Splits whole seconds into parts: 3725 seconds gives 62 minutes, which is 1 hour, 2
		// minutes and 5 seconds.
		minutes = seconds / 60;
		hours = minutes / 60;
		seconds = seconds % 60;
		minutes = minutes % 60;
	}

	public static double GetTimestampSeconds()
	{
		return Stopwatch.GetTimestamp() * ( 1.0 / Stopwatch.Frequency );
	}
}
