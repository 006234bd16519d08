/*
 * Each frame, faces the main camera and divides out the parent's scale so the world scale stays
 * near one.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
	void Update()
	{
		if( Camera.main != null )
		{
			transform.LookAt( Camera.main.transform );

			Vector3 scale = new Vector3( 1f, 1f, 1f );
			transform.localScale = scale;
			scale.Set( 1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 1f / transform.lossyScale.z );
			transform.localScale = scale;
		}
	}
}
