/*
 * Posts each Wwise event named in a comma-separated list on the given object.
 */
using System;
using UnityEngine;

namespace BC
{
	public class AudioUtil
	{
		public static void PostAudioEvents(string audioEvents, GameObject sourceObj)
		{
			if (!audioEvents.Blank())
			{
				string[] array = audioEvents.Split(new char[]
				{
					','
				});
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i];
					// Blank pieces are skipped, so "A,,B" posts A and B; pieces are not trimmed
					// before posting.
					if (!text.Blank())
					{
						AkSoundEngine.PostEvent(text, sourceObj);
					}
				}
			}
		}
	}
}
