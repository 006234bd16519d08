/// <summary>
/// Singleton spawn name; construction and Reset empty it, and IsSet tests for non-empty.
/// </summary>
public class DungeonExitParams : Singleton<DungeonExitParams>
{
	public string spawnObjectName;

	public DungeonExitParams()
	{
		Reset();
	}

	public bool IsSet()
	{
		return spawnObjectName != string.Empty;
	}

	public void Reset()
	{
		spawnObjectName = string.Empty;
	}
}
