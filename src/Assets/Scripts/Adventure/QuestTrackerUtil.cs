/*
 * Tracks quest progress entries that match either one record id or any record carrying a set of
 * tags, and maps a record id back to the entries it matches. Callers build the tag lookup once
 * with GenerateTagRecordLists, then pass it with each id to GetIndicesFromTagLists. GetIdIndex
 * covers the id-type entries. The tracker structs persist their id and counts through the save
 * writer and reader.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    [System.Serializable]
    public struct SIDTracker : ISaveState
    {
		[SerializeField, HideInInspector]
        public string id;
        [SerializeField, HideInInspector]
        public string[] tags;

        [SerializeField, HideInInspector]
        public int desiredQuantity;
		[SerializeField, HideInInspector]
        public int obtainedQuantity;

        [SerializeField]
        private ETrackerEntryType m_trackerType;

        public ETrackerEntryType trackerType { get { return m_trackerType; } }
        /// <summary>
        /// A count at or past the target is complete, so an entry with a desired quantity of 0 is
        /// complete from the start; e.g. 3 of 3 and 4 of 3 both return true.
        /// </summary>
        public bool IsComplete { get { return obtainedQuantity >= desiredQuantity; } }

        /// <summary>
        /// Write and Read must keep the same order: id, desired, then obtained. Tags and tracker
        /// type are not part of this save data and keep their serialized values.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
            sfw.WriteString(id);
            sfw.WriteInt(desiredQuantity);
            sfw.WriteInt(obtainedQuantity);
        }

        public void Read( SaveFileReader sfr )
        {
            id = sfr.ReadString();
            desiredQuantity = sfr.ReadInt();
            obtainedQuantity = sfr.ReadInt();
        }

        /// <summary>
        /// Clears the id and both counts; tags and tracker type are left as they are.
        /// </summary>
        public void Reset()
        {
            id = null;
            desiredQuantity = 0;
            obtainedQuantity = 0;
        }
    }

    public class QuestTrackerUtil
    {
        /// <summary>
        /// Returns the first index holding a TRACK_ID entry with an equal id, or -1. Tag entries
        /// never match here, even when their id is equal.
        /// </summary>
        public static int GetIdIndex( List<SIDTracker> idList, string id )
        {
            for ( int i = 0; i < idList.Count; ++i )
            {
                if ( idList[i].id == id && idList[i].trackerType == BC.ETrackerEntryType.TRACK_ID ) return i;
            }

            return -1;
        }

        public static void NotifyComplete()
        {
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("questTrackerComplete");
        }

        /// <summary>
        /// Keys are positions in trackerEntries, so they stay meaningful only while that list keeps
        /// its order; e.g. entries [ID, TAGS, TAGS] give keys 1 and 2, each holding the records
        /// resolved from that entry's tags.
        /// </summary>
        public static Dictionary<int, List<T>> GenerateTagRecordLists<T>( List<BC.SIDTracker> trackerEntries ) where T : BaseRecord<T>
        {
            Dictionary<int, List<T>> tagLists = new Dictionary<int, List<T>>();

            for ( int i = 0; i < trackerEntries.Count; ++i )
            {
                if ( trackerEntries[i].trackerType == BC.ETrackerEntryType.TRACK_TAGS )
                {
                    tagLists.Add( i, RecordUtil.ProcessTags<T>( trackerEntries[i].tags ) );
                }
            }

            return tagLists;
        }

        public static List<int> GetIndicesFromTagLists<T>( Dictionary<int, List<T>> tagLists, string id ) where T : BaseRecord<T>
        {
            List<int> indices = new List<int>();

            // A blank id, a null lookup, or an id with no record yields an empty list rather than
            // null.
            if ( id.Blank() || tagLists == null ) return indices;

            T record = BaseRecord<T>.Find( id );
            if ( record == null ) return indices;

            // Collects every tracker index whose resolved tag records include this record.
            foreach ( KeyValuePair<int, List<T>> kvp in tagLists )
            {
                if ( kvp.Value.Contains( record ) && !indices.Contains( kvp.Key ) )
                    indices.Add( kvp.Key );
            }

            return indices;
        }
    }
}
