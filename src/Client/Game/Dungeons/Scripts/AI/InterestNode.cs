using UnityEngine;

/// <summary>
/// Interest node that tells AI to orient towards forward direction.
/// </summary>
[ExecuteInEditMode]
public class InterestNode : MonoBehaviour 
{      
	/// <summary>
	/// Gets the cached transform.
	/// </summary>
	/// <value>The cached transform.</value>
	public Transform cachedTransform { get; private set;  }
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		// Runs in the editor too, since OnDrawGizmos reads cachedTransform.
		this.cachedTransform = this.transform;
	}

	/// <summary>
	/// Raises the draw gizmos event.
	/// </summary>
	void OnDrawGizmos() 
	{
		Vector3 position = this.cachedTransform.position;
		
		Gizmos.color = new Color(1.0f, 0.35f, 0.0f);
		// An orange line half a unit along forward shows the facing the node asks for.
		Vector3 distance = this.cachedTransform.forward*0.5f;
		Gizmos.DrawLine(position, (position + distance));
		Gizmos.DrawSphere(position, 0.2f);
	}
}
