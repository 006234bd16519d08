/*
 * Base component for dungeon objects: empty virtual lifecycle hooks for subclasses to override, a
 * lazily cached transform, a visibility flag that notifies listeners, and sprite-based position
 * and hit tests.
 */
using UnityEngine;
using UnityEngine.Events;
using BC;

public class DungeonBehavior : MonoBehaviour 
{
	protected virtual void Awake()
	{
	}
	
	protected virtual void Start()
	{
	}
	
	protected virtual void OnDestroy()
	{
	}
	
	protected virtual void Update()
	{
	}
	
	protected virtual void FixedUpdate()
	{
	}
	
	// We should always use these cachedTransform wrappers so that there aren't anymore non-cached transform accesses
	[HideInInspector]
	public UnityEvent onVisibilityChanged;
	private Transform m_transform = null;
	public Transform cachedTransform
	{
		get
		{
			if (m_transform == null)
			{
				m_transform = transform;
			}
			return m_transform;
		}
	}
	
	private bool mVisible = true;
	public bool visible
	{
		get { return mVisible; }
		set
		{
			// Setting the same value does nothing, so renderers are touched and listeners are
			// invoked only on a real change.
			if (mVisible != value)
			{
				mVisible = value;
				gameObject.SetRendererEnabled(mVisible);
				
				onVisibilityChanged.Invoke();
			}
		}
	}
	
	protected Sprite GetSprite()
	{
		return GetComponent<SpriteRenderer>().sprite;
	}

	public Vector2 center2D
	{
		get
		{
			// Sprite bounds are local to the sprite, so adding the world position gives a world
			// center; the Vector2 conversion drops z.
			return GetSprite().bounds.center + cachedTransform.position;
		}
	}

	public Vector3 pivot3D {
		get {
			return cachedTransform.position;
		}
	}
	
	public Vector2 pivot2D {
		get {
			return cachedTransform.position;
		}
	}
	
	public bool Contains2D(Vector2 pt)
	{
		// Moves the point into the sprite's local frame, and z is set to the bounds center so only
		// x and y decide the test; e.g. pivot (2,3) and point (2.5,3.5) test (0.5,0.5).
		pt -= pivot2D;
		Vector3 pt3 = pt;
		pt3.z = GetSprite().bounds.center.z;
		return GetSprite().bounds.Contains(pt3);
	}
}
