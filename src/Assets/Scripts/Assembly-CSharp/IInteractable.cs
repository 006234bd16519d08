using UnityEngine;

/*
 * Something in a dungeon room that the player can walk up to and use (doors, chests,
 * switches, portals, crafting stations...). DungeonPlayer finds the nearest one among
 * Room.roomInteractables and drives it through this interface.
 * */
public interface IInteractable
{
	// The object that is outlined and that the interact alert is placed over.
	GameObject visual { get; }

	// Whether fighter f, using skill si, may interact with this now.
	bool CanAttemptInteract(DungeonFighter f, SkillInstance si);

	// Start (or perform) the interaction; returns true when it took place.
	bool Interact(DungeonFighter f, SkillInstance si);

	// Stop an ongoing interaction; returns true when it stopped.
	bool StopInteract();

	// Abort the interaction (e.g. the player got interrupted).
	void CancelInteract();
}
