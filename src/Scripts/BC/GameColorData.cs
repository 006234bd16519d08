/*
 * Asset holding a ColorDictionary, hidden from the default inspector.
 */
using UnityEngine;

namespace BC
{
	public class GameColorData : ScriptableObject
	{
        [HideInInspector]
		public ColorDictionary colorDictionary = new ColorDictionary();
	}

}
