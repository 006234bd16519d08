/*
 * Holds tuning and presentation data for one fish type and tracks catches through gameplay stats
 * kept by GameState. When creation completes, it builds localized strings, adds a reference on the
 * portrait (released by the finalizer) and appends itself to a shared static list unless excluded.
 * RegisterCaughtFish updates the counters that GetNumCaught, GetLargestCaught and
 * GetUniqueFishCaught read back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BC
{
    public class FishRecord : BaseRecord<FishRecord>
    {
        public ResourceRef<GameObject> visualPrefab;
        public float fishingLineSnapTimeSeconds;
        public float directionalChangeFrequency;
        public float baseWeight;
        public float turnSpeed;
        public EFishingLure requiredLure;
        public float minDistancePercentage;
        public float maxDistancePercentage;

        public LocString displayName;
        public ResourceRef<Sprite> portrait;

        public ItemRecord itemReward;

        public float weightDenominator;

        public LocString description;

        public bool excludeFromFishiary;

        /// <summary>
        /// Created by the first record to finish creation, so it is null until then; excluded
        /// records never appear in it.
        /// </summary>
        public static List<FishRecord> fishiaryList { get; set; }

        ~FishRecord()
        {
            portrait.Release();
        }

        public override void OnCreationComplete()
        {
            displayName = CreateLocString( "displayName" );
            description = CreateLocString( "description" );

            portrait.AddRef();

            if( fishiaryList == null ) {
                fishiaryList = new List<FishRecord>();
            }

            if( !excludeFromFishiary ) {
                fishiaryList.Add( this );
            }
        }

        public override IEnumerable<ResourceRefBase> GetReferencedResources()
        {
            yield return visualPrefab;
            yield return portrait;
        }

        public override IEnumerable<BaseRecordType> GetReferencedRecords()
        {
            yield return itemReward;
        }

        public void RegisterCaughtFish( float weight) {

            // Read before any counter below is bumped, so a count of zero means this call is the
            // first catch of this fish.
            bool firstCatch = GetNumCaught() <= 0;

            if( firstCatch && !excludeFromFishiary  ) {
                Singleton<GameState>.Instance.IncreaseGameplayStat( "uniqueFishiaryFishCaught", 1 );
            }

            if( itemReward != null ) {
                // Per-rarity count keyed by the reward item's default rarity name; it is skipped
                // when the fish has no reward item.
                Singleton<GameState>.Instance.IncreaseGameplayStat( "fishCaught", itemReward.defaultRarity.ToString(), 1 );
            }

            Singleton<GameState>.Instance.IncreaseGameplayStat( "fishCaught", 1 );
            Singleton<GameState>.Instance.IncreaseGameplayStat( "fishCaught", id, 1 );
            // Stored as tenths of the weight, truncated to an int: a weight of 3.47 becomes 34.
            // GetLargestCaught returns this scaled value as a float, not the original weight.
            Singleton<GameState>.Instance.SetMaxGameplayStat( "largestFishCaught", id, (int)( weight * 10 ) );
        }

        public int GetNumCaught() {
            return Singleton<GameState>.Instance.GetGameplayStat( "fishCaught", id, string.Empty );
        }

        public float GetLargestCaught() {
            return Singleton<GameState>.Instance.GetGameplayStat( "largestFishCaught", id, string.Empty );
        }

        public static int GetUniqueFishCaught() {
            return Singleton<GameState>.Instance.GetGameplayStat( "uniqueFishiaryFishCaught", string.Empty, string.Empty );
        }
        
    }
}
