using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VolumetricFogAndMist;

namespace BC {
    public class AssignDungeonPlayerToFogVolume : MonoBehaviour {
    	private void Start()
    	{
    		StartCoroutine(assignDungeonPlayer());
    	}
        
    	/// <summary>
    	/// Exits at once if there is no FogVolume in the children. Otherwise it polls once per
    	/// frame for the DungeonPlayer singleton, then uses its character controller as the fog's
    	/// target collider.
    	/// </summary>
    	private IEnumerator assignDungeonPlayer()
    	{
    		FogVolume fogVolumeComponent = gameObject.GetComponentInChildren<FogVolume>();
    		if(fogVolumeComponent == null) {
    			yield break;
    		}
        
    		while(!BehaviourSingleton<DungeonPlayer>.Exists) {
    			yield return null;
    		}
        
    		// From actual experimentation, whenever we would have null reference errors is when the BehaviourSingleton was null, not when
    		// the DungeonPlayer's component was null so I suspect that during loading/switching out of a room, we have a case where
    		// the BehaviourSingleton isn't being recreated by waiting until we have a non-null object. This "solves" the issue (albeit a hack?)
        
    		fogVolumeComponent.targetCollider = BehaviourSingleton<DungeonPlayer>.InstanceNoCreate.charController;
    	}
    }
}
