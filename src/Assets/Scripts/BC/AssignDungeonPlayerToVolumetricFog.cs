/*
 * Waits, one frame at a time, until the DungeonPlayer singleton exists. Then it sets the player's
 * game object as the character of the VolumetricFog on this object or its children. If there is no
 * such component, it does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VolumetricFogAndMist;

namespace BC {
	public class AssignDungeonPlayerToVolumetricFog : MonoBehaviour {
		private void Start()
		{
			StartCoroutine(assignDungeonPlayer());
		}
        
		private IEnumerator assignDungeonPlayer()
		{
			VolumetricFog fogVolumeComponent = gameObject.GetComponentInChildren<VolumetricFog>();
			if(fogVolumeComponent == null) {
				yield break;
			}
        
			while(!BehaviourSingleton<DungeonPlayer>.Exists) {
				yield return null;
			}

			fogVolumeComponent.character = BehaviourSingleton<DungeonPlayer>.InstanceNoCreate.gameObject;
		}
	}
}
