/*
 * Spawns effect prefabs from this object: either a free copy at its position and rotation, or a
 * copy parented to it that keeps the prefab's own local transform.
 */
using UnityEngine;

public class PlayEffectTriggers : MonoBehaviour {

	public void PlayEffect(GameObject effectPrefab)
	{
		Instantiate(effectPrefab, gameObject.transform.position, gameObject.transform.rotation);
	}

	public void PlayEffectAttached(GameObject effectPrefab)
	{
		GameObject spawnedObject = Instantiate(effectPrefab) as GameObject;
		spawnedObject.transform.SetParent(gameObject.transform, false);
	}

	public void PlaySound(AudioClip clip)
	{

	}
}
