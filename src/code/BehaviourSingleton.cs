using UnityEngine;

/// <summary>
/// Instance creates an object on demand. InstanceNoCreate and Exists never do.
/// </summary>
public class BehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T mInstance;

	public static bool Exists { get { return mInstance != null; } }

	protected static void RegisterSingletonInstance( T self )
	{
		mInstance = self;
	}

	protected static void DeregisterSingletonInstance( T self )
	{
		// Clears the instance whatever object is passed.
		mInstance = null;
	}

	public static T InstanceNoCreate { get { return mInstance; } }
	// no instance yet (none placed in a loaded scene): make one, started as its scene's object would be by now,
	// kept like the persistent global scenes' objects
	public static T Instance { get { if (mInstance == null) { mInstance = new GameObject(typeof(T).Name).AddComponent<T>(); DontDestroyOnLoad(mInstance.gameObject); mInstance.gameObject.SendMessage("Start", null, SendMessageOptions.DontRequireReceiver); } return mInstance; } }
}
