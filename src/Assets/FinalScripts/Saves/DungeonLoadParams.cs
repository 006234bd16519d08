/// <summary>
/// Singleton that holds a room position and a spawn object name; the constructor calls Reset, and
/// IsSet reports whether any field differs from the values Reset assigns.
/// </summary>
public class DungeonLoadParams : Singleton<DungeonLoadParams> {
    public int roomX;
    public int roomY;
    public string spawnObjectName;

    public DungeonLoadParams() {
        Reset();
    }

    public bool IsSet() { return roomX != 0 || roomY != 0 || spawnObjectName != string.Empty; }

    public void Reset() {
        roomX = roomY = 0;
        spawnObjectName = string.Empty;
    }
}
