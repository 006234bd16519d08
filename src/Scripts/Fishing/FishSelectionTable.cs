using UnityEngine;
using System;

namespace GALDALIA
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
