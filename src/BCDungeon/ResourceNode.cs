/*
 * Resource spawn point that picks a record from a tag-based resource table and saves which record
 * it picked and whether its container was emptied. ToSaveState reads the looted state from the
 * child ItemContainer. FromSaveState restores the flag and re-assigns the selection from the
 * director's resource spawn table. Spawn then creates the selection and, if it was looted, leaves
 * the container opened and empty.
 */
using UnityEngine;

namespace BCDungeon
{
	[ExecuteInEditMode]
	public class ResourceNode : BC.TagBasedNode<BC.ResourceSpawnTable, BC.ResourceRecord>, ISaveable
	{
        private bool hasBeenLooted { get; set; }

        // Draw the node's direction vector so we can see where it's pointing.
        private void OnDrawGizmos()
		{
			var pos = cachedTransform.position;
			var fwd = cachedTransform.forward;
			var right = cachedTransform.right;

			// Two arrowhead lines angled back 45 degrees either side of forward.
			Vector3 spawnDirA = (-fwd + right).normalized;
			Vector3 spawnDirB = (-fwd - right).normalized;

			Vector3 fwdPos = pos + (fwd * 1.0f);

			Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.75f);
			// The 1.6 cube is raised by half its height so it sits on the node's base.
			Gizmos.DrawCube(pos + new Vector3(0, 0.8f, 0), new Vector3(1.6f, 1.6f, 1.6f));
			Gizmos.DrawLine(pos, fwdPos);
			Gizmos.DrawLine(fwdPos, fwdPos + (spawnDirA * 0.4f));
			Gizmos.DrawLine(fwdPos, fwdPos + (spawnDirB * 0.4f));
		}

        public void Spawn()
        {
            if (selectionTable != null)
            {
                // Spawning comes first so the child container exists before the looted state is
                // applied to it.
                selectionTable.Spawn();
            }
            if(hasBeenLooted)
            {
                var ic = gameObject.GetComponentInChildren<ItemContainer>(true);
                if(ic != null)
                {
                    ic.SetLoot(null);
                    ic.disableMainMeshOnStart = true;
                    ic.opened = true;
                }
            }
        }


        public BC.BaseSaveState ToSaveState()
        {
            var state = new SaveState(this);
            state.selectedRecordId = selectedRecordId;
            var container = gameObject.GetComponentInChildren<ItemContainer>(true);
            if (container != null)
            {
                // Looted means the container was empty at save time. Without a container, it stays
                // false.
                state.hasBeenLooted = container.empty;
            }
            return state;
        }


        public void FromSaveState(BC.BaseSaveState bss)
        {
            var state = bss as SaveState;
            if (state != null)
            {
                hasBeenLooted = state.hasBeenLooted;
                // Restoring the selection needs a non-blank record id and the director's resource
                // spawn table. Otherwise only the looted flag is restored.
                if (!MyExtensionMethods.Blank(state.selectedRecordId) &&
                    DungeonDirector.Instance.directorParams != null &&
                    DungeonDirector.Instance.directorParams.resourceSpawningParams.resourceSpawnTable != null)
                {
                    // The node is activated before the selection is assigned.
                    gameObject.SetActive(true);
                    AssignSelection(DungeonDirector.Instance.directorParams.resourceSpawningParams.resourceSpawnTable, state.selectedRecordId);
                }
            }
        }

        public class SaveState : BC.BaseSaveState
        {
            public string selectedRecordId;
            public bool hasBeenLooted;
            // Remember to call the base constructor in your constructor with MonoBehaviours.
            public SaveState(MonoBehaviour beh) : base(beh) { }
            // If your SaveState isn't attached to a game object, construct it from an id instead.
            public SaveState(string id) : base(id) { }

            // Used to write data to file.
            public override void Write(SaveFileWriter sfw)
            {
                base.Write(sfw);
                // The layout is a bool for whether an id exists, then, only if it does, the looted
                // bool and the id string. Read must consume fields in this same order. With no id,
                // a single false is written, and the looted state is not stored.
                bool hasSelectedRecordId = !MyExtensionMethods.Blank(selectedRecordId);
                sfw.WriteBool(hasSelectedRecordId);
                if (hasSelectedRecordId)
                {
                    sfw.WriteBool(hasBeenLooted);
                    sfw.WriteString(selectedRecordId);
                }
            }

            // If we reuse a SaveState but don't use all vars, we need to reset them.
            public override void Reset()
            {
                base.Reset();
                selectedRecordId = null;
                // Clears both fields, so a reused state reading a save with no id does not keep
                // stale values.
                hasBeenLooted = false;
            }

            // Loads the data from file.
            public override void Read(SaveFileReader sfr)
            {
                base.Read(sfr);
                bool hasSelectedRecordId = sfr.ReadBool();
                if (hasSelectedRecordId)
                {
                    hasBeenLooted = sfr.ReadBool();
                    selectedRecordId = sfr.ReadString();
                }
            }
        }
    }
}
