/*
 * Declares AmplifyColor.Quality: Mobile is 0 and the default, and Standard is 1.
 */
using UnityEngine;

namespace AmplifyColor
{
	public enum Quality
	{
		Mobile = 0,
		Standard = 1
	}
}
