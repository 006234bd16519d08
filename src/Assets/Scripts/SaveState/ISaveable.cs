// A scene object (room option, exit, loot container, door, ...) whose state is kept per room.
// Room gathers ToSaveState() from every ISaveable below it when the room is saved, and hands the
// stored state back through FromSaveState() when the room is built again.
public interface ISaveable
{
    BC.BaseSaveState ToSaveState();

    void FromSaveState(BC.BaseSaveState bss);
}
