/*
 * Marks a place in the level that holds a lore record chosen from a selection table, draws it in
 * the editor, and saves and restores which record it holds and whether it was looted.
 * FromSaveState reassigns the saved record and stores the looted flag. Spawn later uses that flag
 * to put the node's child container and lore dispenser into their already-used state, so a load
 * must be applied before Spawn for the looted state to show. SaveState writes and reads its fields
 * in the same fixed order.
 */
using UnityEngine;
using BCDungeon;

namespace BC
{
    /// this is just a node that contains a lore selection table.
    public class LoreNode : TagBasedNode<RecordSelectionTable<LoreRecord>, LoreRecord>, ISaveable
    {
        #region Properties
        private bool hasBeenLooted { get; set; }
        #endregion


        /// <summary>
        /// Draws a translucent green 1.6-unit cube raised by 0.8, so its base sits on the node. It
        /// adds an arrow one unit along forward whose two 0.4-unit barbs point back at 45 degrees
        /// to either side.
        /// </summary>
        private void OnDrawGizmos()
        {
            Vector3 cachedPos = cachedTransform.position;
            Vector3 cachedFwd = cachedTransform.forward;
            Vector3 cachedRight = cachedTransform.right;

            Vector3 forwardPlusRight = (-cachedFwd + cachedRight).normalized;
            Vector3 forwardMinusRight = (-cachedFwd - cachedRight).normalized;

            Vector3 offsetPos = cachedPos + cachedFwd * 1.0f;

            Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.75f);
            {
                Gizmos.DrawCube(cachedPos + new Vector3(0.0f, 0.8f, 0.0f), new Vector3(1.6f, 1.6f, 1.6f));
                Gizmos.DrawLine(cachedPos, offsetPos);
                Gizmos.DrawLine(offsetPos, offsetPos + forwardPlusRight * 0.4f);
                Gizmos.DrawLine(offsetPos, offsetPos + forwardMinusRight * 0.4f);
            }
        }


        public void Spawn()
        {
            if (selectionTable != null)
            {
                // Only tables that also implement ISpawningTable spawn anything; other tables are
                // skipped.
                ISpawningTable ist = selectionTable as ISpawningTable;
                if (ist != null)
                {
                    ist.Spawn();
                }

                // The looted state takes effect only if a selection table exists, since this check
                // sits inside the table check.
                if (hasBeenLooted)
                {
                    // Searches inactive children as well, so a container that is not yet active is
                    // still found.
                    ItemContainer container = gameObject.GetComponentInChildren<ItemContainer>(true);
                    if (container != null)
                    {
                        container.gold = 0;
                        container.disableMainMeshOnStart = true;
                        container.opened = true;
                        LoreDispenser ld = gameObject.GetComponentInChildren<LoreDispenser>(true);
                        if (ld != null)
                        {
                            ld.m_wasCompleted = hasBeenLooted;
                        }
                    }
                }
            }
        }


        #region ISaveable methods

        public BaseSaveState ToSaveState()
        {
            SaveState retval = new SaveState(this);
            retval.selectedRecordId = selectedRecordId;
            LoreDispenser dispenser = gameObject.GetComponentInChildren<LoreDispenser>(true);
            if (dispenser != null)
            {
                // Counts as looted only when the dispenser has completed and its completion is
                // one-shot. Without a dispenser the flag keeps its default of false.
                retval.hasBeenLooted = (dispenser.m_wasCompleted && dispenser.m_onCompleteIsOneShot);
            }
            return (retval);
        }


        public void FromSaveState(BaseSaveState bss)
        {
            SaveState recState = bss as SaveState;
            if (recState != null)
            {
                // A blank id or a missing lore table leaves the node's selection unchanged, but
                // the looted flag below is still applied.
                if (recState.selectedRecordId.Blank() == false &&
                    DungeonDirector.Instance.directorParams != null &&
                    DungeonDirector.Instance.directorParams.loreParams.loreTable != null)
                {
                    RecordSelectionTable<LoreRecord> selTable =
                        DungeonDirector.Instance.directorParams.loreParams.loreTable.GetComponent<RecordSelectionTable<LoreRecord>>();

                    if (selTable != null)
                    {
                        gameObject.SetActive(true);
                        AssignSelection(selTable, recState.selectedRecordId);
                    }
                }

                hasBeenLooted = recState.hasBeenLooted;
            }
        }
        #endregion


        public class SaveState : BaseSaveState
        {
            public string selectedRecordId;
            public bool hasBeenLooted;

            public SaveState(MonoBehaviour beh) : base(beh) { }
            public SaveState(string id) : base(id) { }


            public override void Write(SaveFileWriter sfw)
            {
                base.Write(sfw);

                // hasBeenLooted is written only together with a record id, so a state with no
                // record writes just the false flag and no looted value.
                bool hasRecord = (selectedRecordId.Blank() == false);
                sfw.WriteBool(hasRecord);
                if (hasRecord == true)
                {
                    sfw.WriteBool(hasBeenLooted);
                    sfw.WriteString(selectedRecordId);
                }
            }


            public override void Reset()
            {
                base.Reset();

                selectedRecordId = null;
            }


            /// <summary>
            /// Must read in exactly the order Write wrote. When no record was written, both fields
            /// keep whatever values they held before.
            /// </summary>
            public override void Read(SaveFileReader sfr)
            {
                base.Read(sfr);

                bool hasRecord = sfr.ReadBool();
                if (hasRecord == true)
                {
                    hasBeenLooted = sfr.ReadBool();
                    selectedRecordId = sfr.ReadString();
                }
            }
        }
    }
}
