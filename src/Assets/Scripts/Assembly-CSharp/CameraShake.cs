/*
 * Holds a camera shake offset vector, zero by default, for other code.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{

	public Vector3 offset = new Vector3(0f,0f,0f);
	
}
