/*
 * Editor-and-runtime component holding a prefab reference and a cached transform.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour {
	
    public GameObject prefab;
    public Transform cachedTransform { get; set; }

}
