/*
 * In play mode, replaces a placeholder's children with an instance of a prefab, then expands any
 * placeholders inside that instance in turn.
 */
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class UIPrefabInstance : MonoBehaviour {
	public GameObject prefab;
	public bool destroyExistingChildren = true;

	void Awake() {
		if ( Application.isPlaying ) {
			CreateInstance( this );
		}
	}

	public static void CreateInstance( UIPrefabInstance pi ) {
		if ( !pi.prefab || !pi.enabled ) {
			return;
		}

		// Disabling the component and clearing prefab mark the placeholder as done, so any later
		// call on it returns at once.
		pi.enabled = false;

		GameObject go = GameObject.Instantiate( pi.prefab );
		if ( go == null ) {
			BC.FatalError.Halt( "UIPrefabInstance: Couldn't instantiate prefab " + pi.prefab );
			return;
		}

		go.name = pi.prefab.name;

		if ( pi.destroyExistingChildren ) {
			List<GameObject> destroyList = new List<GameObject>();
			foreach ( Transform child in pi.transform ) {
				if ( child != pi.gameObject ) {
					destroyList.Add( child.gameObject );
				}
			}

			foreach ( GameObject o in destroyList ) {
				// The old children are detached first because Destroy is deferred to the end of
				// the frame; otherwise they would sit beside the new instance until then.
				o.transform.SetParent( null, true );
				Destroy( o );
			}

		}

		go.transform.SetParent( pi.transform, false );
		pi.prefab = null;

		RectTransform instanceTransform = go.GetComponent<RectTransform>();
		UIPrefabInstance[] childPrefabInstances = go.GetComponentsInChildren<UIPrefabInstance>();

		foreach ( UIPrefabInstance childPI in childPrefabInstances ) {
			CreateInstance( childPI );
		}
	}

}
