/*
 * Declares a selection table typed to fish records, plus a serializable record id paired with a
 * weight.
 */
using UnityEngine;
using System;

namespace BC
{
    public class FishSelectionTable : RecordSelectionTable<FishRecord>
    {
    }

    [System.Serializable]
    public class FishSpawnParams
    {
        public string fishRecordId;
        public int weight = 1;
    }
}
