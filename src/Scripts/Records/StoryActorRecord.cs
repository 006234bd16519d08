/*
 * Record for a story character, tied to an Actor enum value and carrying a portrait, a room
 * background, a bio banner, a localized name and title, and a fighter record. Creation builds the
 * localized strings and then calls AddRefResources. FindByActor searches All for the record
 * matching an actor.
 */
using BC;

public class StoryActorRecord : BaseRecord<StoryActorRecord>
{
    public enum Actor
    {
        None = 0,
        Knolan = 1,
        Gully = 2,
        RedMonika = 3,
        Garrison = 4,
        Calibretto = 5,
        Alumon = 6,

        NPC_Blacksmith = 7,
        Fish_Monger = 8,
        Tavern_Keep = 9,
        NPC_Shady = 10,
        NPC_Enchanter= 11,
        NPC_Beastmaster = 12,
        NPC_Curio = 13,
        NPC_Miner = 14,
        NPC_Bridgekeeper = 15,
        NPC_ArenaMaster = 16
    }

    public Actor actorEnum;

    public ResourceRef<UnityEngine.Sprite> portrait;

    public ResourceRef<UnityEngine.Sprite> roomBG;

    public ResourceRef<UnityEngine.Sprite> bookBioBanner;

    public LocString name;
    public LocString title;

    public FighterRecord fighterRecord;

    public override System.Collections.Generic.IEnumerable<ResourceRefBase> GetReferencedResources()
    {
        yield return portrait;
        yield return roomBG;
        yield return bookBioBanner;
    }

    public override void OnCreationComplete()
    {
        base.OnCreationComplete();

        name = CreateLocString("name");
        title = CreateLocString("title");

        AddRefResources();
    }

    public static StoryActorRecord FindByActor(Actor actor)
    {
        // None is answered with null before searching, so a record tagged None is never returned
        // by this lookup.
        if(actor == Actor.None) return null;
        // Returns the first record whose actorEnum matches; with duplicates, later records are
        // never reached.
        return All.Find(x=> x.actorEnum == actor);
    }
}
