using System.Collections;
using UnityEngine;

namespace BC {
    public class AssignDungeonPlayerToAmplifyColor : MonoBehaviour {
	    private void Start()
	    {
		    StartCoroutine(assignDungeonPlayer());
	    }
        
	    /// <summary>
	    /// Exits at once if no AmplifyColorBase is in the children. Otherwise it polls once per
	    /// frame until the DungeonPlayer singleton exists, then uses the player's transform as the
	    /// volume proxy.
	    /// </summary>
	    private IEnumerator assignDungeonPlayer()
	    {
		    AmplifyColorBase colorComponent = gameObject.GetComponentInChildren<AmplifyColorBase>();
		    if(colorComponent == null) {
			    yield break;
		    }
        
		    // InstanceNoCreate is read only after Exists is true.
		    while(!BehaviourSingleton<DungeonPlayer>.Exists) {
			    yield return null;
		    }
        
		    // From actual experimentation, whenever we would have null reference errors is when the BehaviourSingleton was null, not when
		    // the DungeonPlayer's component was null so I suspect that during loading/switching out of a room, we have a case where
		    // the BehaviourSingleton isn't being recreated by waiting until we have a non-null object. This "solves" the issue (albeit a hack?)
        
		    colorComponent.TriggerVolumeProxy = BehaviourSingleton<DungeonPlayer>.InstanceNoCreate.cachedTransform;
	    }
    }
}
