/*
 * Builds the string ids that link saved state to scene objects, and recreates saved-state objects
 * from stored type names. An id comes either from a MonoBehaviour or from a stored string. From a
 * MonoBehaviour, it is the type name plus the GameObject path, with the current dungeon's name
 * removed. From a stored string, its second slash-separated segment is remapped when that scene is
 * patched. Subclasses override Write, Read and Reset, and SaveStateFactory turns a stored type
 * name back into the matching subclass built from the id alone.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BCDungeon;

namespace BC
{
    /// <summary>
    /// Base type for per-object save records. Its own Write, Read and Reset do nothing, so each
    /// subclass must write and read its fields in matching order.
    /// </summary>
    [Serializable]
    public class BaseSaveState : IEquatable<MonoBehaviour>, ISaveState
    {
        protected string m_id;

        /// <summary>
        /// Treats the second segment of the id as a scene name. With scene 'A' patched to 'B',
        /// 'Door/A/Room' becomes 'Door/B/Room', and every '/A/' is replaced. An id with fewer than
        /// two segments throws inside the try and is kept unchanged, as is any id where another
        /// exception is raised there.
        /// </summary>
        public BaseSaveState (string _id)
        {
            try {
                string[] name = _id.Split('/');
                string sceneName = name[1];

                if (!sceneName.Blank() && BattleChasersApplication.Instance.IsScenePatched(sceneName)) {
                    string outScene;
                    BattleChasersApplication.Instance.GetPatchedScene(sceneName, out outScene);
                    _id = _id.Replace("/" + sceneName + "/", "/" + outScene + "/");
                }
            }
            catch (Exception) {

            }

            m_id = _id;
        }

        /// <summary>
        /// Removes the first occurrence of the current dungeon's name plus the one character after
        /// it. 'Door/Crypt/Room1' inside dungeon 'Crypt' becomes 'Door/Room1'; outside a dungeon
        /// the id stays whole.
        /// </summary>
        public BaseSaveState (MonoBehaviour beh)
        {
            m_id = GenerateId(beh);
            if (BCDungeon.DungeonMaster.Instance.currentDungeon != null)
            {
                int idx = m_id.IndexOf(BCDungeon.DungeonMaster.Instance.currentDungeon.name);
                if (idx >= 0)
                {
                    m_id = m_id.Remove(idx, BCDungeon.DungeonMaster.Instance.currentDungeon.name.Length + 1);
                }
            }
        }

        /// <summary>
        /// Joins the component's short type name with its GameObject path, so two components of the
        /// same type on one object get the same id.
        /// </summary>
        public static string GenerateId(MonoBehaviour beh)
        {
            string name = beh.GetType().Name;
            string path = beh.gameObject.GetPath();
            return name + path;
        }

        /// <summary>
        /// Regenerates the other component's id without the dungeon-name removal done in the
        /// constructor, then compares it with the stored id.
        /// </summary>
        bool IEquatable<MonoBehaviour>.Equals(MonoBehaviour other)
        {
            return GenerateId(other) == id;
        }

        public string GetObjectNameInfo()
        {
            return id;
        }

        public virtual void Write(SaveFileWriter sfw)
        {
        }

        public virtual void Read(SaveFileReader sfr)
        {
        }

        public virtual void Reset()
        {
        }

        public string id { get { return m_id; } }
    }

    public static class SaveStateFactory
    {
        /// <summary>
        /// Matches typeName against Type.ToString() for each supported nested SaveState type, which
        /// yields the full name with '+' before the nested part. An unrecognised name returns null.
        /// </summary>
        public static BaseSaveState GetSaveStateOfType(string typeName, string id)
        {
            BaseSaveState retVal = null;
            if (typeName == typeof(BCDungeon.EncounterNode.SaveState).ToString()) {
                retVal = new BCDungeon.EncounterNode.SaveState(id);
            }
            else if (typeName == typeof(BCDungeon.RoomOption.SaveState).ToString()) {
                retVal = new BCDungeon.RoomOption.SaveState(id);
            }
            else if (typeName == typeof(BCDungeon.RoomExit.SaveState).ToString()) {
                retVal = new BCDungeon.RoomExit.SaveState(id);
            }
            else if (typeName == typeof(BCDungeon.LootContainer.SaveState).ToString()) {
                retVal = new BCDungeon.LootContainer.SaveState(id);
            }
            else if (typeName == typeof(BCDungeon.ResourceNode.SaveState).ToString()) {
                retVal = new BCDungeon.ResourceNode.SaveState(id);
            }
            else if (typeName == typeof(LoreNode.SaveState).ToString()) {
                retVal = new LoreNode.SaveState(id);
            }
            else if (typeName == typeof(BCDungeon.CraftingStationNode.SaveState).ToString()) {
                retVal = new BCDungeon.CraftingStationNode.SaveState(id);
            }
            else if (typeName == typeof(Door.SaveState).ToString()) {
                retVal = new Door.SaveState(id);
            }
            else if (typeName == typeof(DungeonSavePoint.SaveState).ToString()) {
                retVal = new DungeonSavePoint.SaveState(id);
            }
            else if (typeName == typeof(FishingHole.SaveState).ToString()) {
                retVal = new FishingHole.SaveState(id);
            }
            else if (typeName == typeof(Breakable.SaveState).ToString()) {
                retVal = new Breakable.SaveState(id);
            }
            else if (typeName == typeof(SaveActiveState.SaveState).ToString()) {
                retVal = new SaveActiveState.SaveState(id);
            }
            return retVal;
        }
    }
}
