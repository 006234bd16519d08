/*
 * Defines a quest objective with its type, map and dungeon links, localized texts and an optional
 * tracker prefab. OnCreationComplete calls AddRef on the tracker prefab once the record is loaded.
 */
using BC;

public class ObjectiveRecord : BaseRecord<ObjectiveRecord>
{
    public enum ObjectiveType
    {
        Major,
        Minor,
        Dungeon,
		Hidden,
		Daily
    }
    
    public enum State
    {
        Locked,
        Active,
        Complete,
        AwaitingCompletion
    }

    public ObjectiveType type;
    public string mapNode;
    public string dungeonId;
    public LocString name;
    public LocString description;
    public ResourceRef<UnityEngine.GameObject> questTrackerPrefab;

    public ObjectiveRecord()
    { }

    public override void OnCreationComplete()
    {
        name = CreateLocString("name");
        description = CreateLocString("description");
        if (questTrackerPrefab != null)
        {
            questTrackerPrefab.AddRef();
        }
    }

    public bool showPersistentIcon
    {
		// Only Major objectives show a persistent icon; Minor, Dungeon, Hidden and Daily
		// objectives do not.
		get { return  type == ObjectiveType.Major; }
    }

    public override System.Collections.Generic.IEnumerable<ResourceRefBase> GetReferencedResources()
    {
        yield return questTrackerPrefab;
    }
}
