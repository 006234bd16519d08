using System;
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    public class RecordUtil
    {
        /// <summary>
        /// Returns records carrying every tag in tags, or null when tags is empty, the first tag
        /// matches nothing, or no record has enough tags. The final filter can still leave an empty
        /// list. Duplicate tags count toward the length check.
        /// </summary>
        public static List<RecordType> ProcessTags<RecordType>(string[] tags) where RecordType : BaseRecord<RecordType>
        {
            List<RecordType> result = new List<RecordType>();
            int tagsLength = tags.Length;
            if (tagsLength <= 0)
            {
                return null;
            }
            // First, filter by tags. All records found will have the specified tag.
            int lowestTagCount = 0;
            // Scans the shortest tag list found. A null list for any later tag is logged and
            // skipped here, but the final filter still requires that tag.
            List<RecordType> records = BaseRecord<RecordType>.FindByTag(tags[0]);
            for (int q = 1; q < tagsLength; q++)
            {
                List<RecordType> newlist = BaseRecord<RecordType>.FindByTag(tags[q]);
                if (newlist == null)
                {
                    Debug.LogError("No record of " + typeof(BaseRecord<RecordType>).Name + " contains the tag: " + tags[q]);
                }
                if (newlist != null && records != null && newlist.Count < records.Count)
                {
                    records = newlist;
                    lowestTagCount = q;
                }
            }
            if (records == null)
            {
                return null;
            }
            // Ok, at this point we have a list of records that all have the tag at lowestTagCount. Lets find the records that have more tags
            for (int i = 0; i < records.Count; i++)
            {
                // Cheap reject: a record with fewer tags than requested cannot hold them all.
                if (records[i].tags.Count >= tagsLength)
                {
                    result.Add(records[i]);
                }
            }
            // No luck!
            if (result.Count <= 0)
            {
                return null;
            }
            // Ok, at this point we should have a list of records that contain all of the search tags.
            // Now we only have to make sure that the record tags include ALL of the tags
            for (int tagIndex = 0; tagIndex < tagsLength; tagIndex++)
            {
                // Every record here came from this tag's list, so it is skipped.
                if (tagIndex == lowestTagCount)
                {
                    continue;
                }
                string tagName = tags[tagIndex];
                for (int resultIndex = 0; resultIndex < result.Count; resultIndex++)
                {
                    List<string> idList = result[resultIndex].tags;
                    if (!idList.Contains(tagName))
                    {
                        result.RemoveAt(resultIndex);
                        // Steps back so the element shifted into this slot by RemoveAt is still
                        // checked.
                        --resultIndex;
                    }
                }
            }
            return result;
        }
    }
}
