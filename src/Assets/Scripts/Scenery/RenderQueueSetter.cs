using UnityEngine;

// With a quad set to have a material with a shader like a regular transparent shader, and set the queue to
// -1, the quad will render before the background geometry. Here we set the render queue of this quad
// instance so it renders before the walls.  This component can be attached to any object that uses the 
// particles/additive shader in the standard assets to control its render que.  It fixes issues where particles
// render behind opaque objects when they should be in front.
public class RenderQueueSetter : MonoBehaviour
{
	public int renderQueue = -1;
	public string sortingLayerName;
	public int sortingOrder = -1;

	/// <summary>
	/// The previous values start equal to the defaults (-1, -1 and null), so a default setting is
	/// never pushed until it is changed.
	/// </summary>
	private int mPrevRenderQueue = -1;
	private string mPrevSortingLayerName;
	private int mPrevSortingOrder = -1;
	
	void Awake()
	{
		Set ();	
	}

	void Update ()
	{
		Set ();
	}

	/// <summary>
	/// Runs every frame. Each setting is pushed to the Renderer only when it differs from the last
	/// value pushed, so an unchanged setting costs one comparison.
	/// </summary>
	void Set ()
	{
		if (renderQueue != mPrevRenderQueue)
		{
			// Reading Renderer.material gives this renderer its own material instance, so other
			// objects sharing the asset keep their queue.
			Material material = GetComponent<Renderer> ().material;
			material.renderQueue = renderQueue;
			mPrevRenderQueue = renderQueue;
		}
		if (sortingLayerName != mPrevSortingLayerName)
		{
			GetComponent <Renderer> ().sortingLayerName = sortingLayerName;
			mPrevSortingLayerName = sortingLayerName;
		}
        
        if(sortingOrder != mPrevSortingOrder)
        {
            mPrevSortingOrder = sortingOrder;
            GetComponent<Renderer>().sortingOrder = sortingOrder;
        }
	}
}
