/*
 * Declares WorldAltInteractType, an internal enum of ten target kinds ending with Other.
 */
using UnityEngine;

namespace BC
{
    internal enum WorldAltInteractType
    {
        Dungeon,
        NPC,
        Encounter,
        Loot,
        Event,
        BlinkStation,
        Lore,
        SpawnedDungeon,
        FSM,
        Other
    }
}
