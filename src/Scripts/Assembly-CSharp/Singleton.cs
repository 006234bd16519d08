/// <summary>
/// Creates one instance per T on the first Instance or Init call. Exists checks for it without
/// creating one.
/// </summary>
public class Singleton<T> where T : new()
{
	protected static T mInstance;

	// make protected so that any child can also use its own constructor if needed
	// but subclass will need to specify a protected/public ctor for us to be able to use it properly
	protected Singleton() { }

	public static T Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new T();
			}

			return mInstance;
		}
	}

	public static bool Exists
	{
		get {
			return mInstance != null;
		}
	}

	public static void Init()
	{
		if (mInstance == null)
		{
			mInstance = new T();
		}
	}
}
