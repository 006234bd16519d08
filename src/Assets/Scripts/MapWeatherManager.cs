/*
 * Drives the world map's cloud layer from per-region weather. Each region rolls a weather from its
 * weighted entries on Start and on every day-change event. The weather of the player's region, or
 * of the region in view while the camera is being moved, becomes the current weather unless
 * ForceWeather has pinned one. A grid of nodes over the camera bounds counts the clouds near each
 * cell, and every half second UpdateClouds steps the cloud count toward the weather's intensity.
 * New or reused clouds start on the least crowded nodes at the edge of a window around the camera,
 * and only clouds that have died or left the view are reused or destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    public class MapWeatherManager : BehaviourSingleton<MapWeatherManager>
    {
        ///////////////////////////////////////////////////////////
        const float SpawnGridXCellSize              = 120f;
        /// <summary>
        /// The grid's second axis is world Z: SpawnGridYCellSize divides the Z extent, so each cell
        /// covers 120 by 60 world units on the XZ plane.
        /// </summary>
        const float SpawnGridYCellSize              = 60f;
        const float CameraXDistanceFromCenter       = 500f;
        const float CameraYDistanceFromCenter       = 250f;        
        ///////////////////////////////////////////////////////////
        const float CloudPositionXOffsetRange       = 30f;
        /// <summary>
        /// Largest random jitter, plus or minus, added to a node's X and Y when a cloud is placed
        /// there.
        /// </summary>
        const float CloudPositionYOffsetRange       = 10f;
        ///////////////////////////////////////////////////////////
        const int   SpawnGridXSlotsFromCenter       = 4;
        /// <summary>
        /// The spawn window spans the camera's cell plus four cells each way, nine by nine cells.
        /// </summary>
        const int   SpawnGridZSlotsFromCenter       = 4;    
        ///////////////////////////////////////////////////////////         
        const float CameraHeightOutOfBounds         = 275f;        
        const float CameraWidthOutOfBounds          = 550f;
        const float CameraYOffset                   = 280f;        
        /// <summary>
        /// Moves the spawn window's centre four cells further along Z than the camera's cell.
        /// </summary>
        const int   SpawnGridYOffset                = 4;
        /// <summary>
        /// Seconds between UpdateClouds calls made from Update.
        /// </summary>
        const float WeatherUpdateInterval           = 0.5f;        
        ///////////////////////////////////////////////////////////
        [SerializeField]
        GameObject              m_weatherLayer;
        /// <summary>
        /// Cached in Awake; node positions are stored in this transform's local space and clouds
        /// are parented under it.
        /// </summary>
        Transform               m_weatherLayerTransform;
        /// <summary>
        /// Z given to every placed cloud before the weather's random depth offset is subtracted.
        /// </summary>
        [SerializeField]
        float                   m_defaultCloudZ = -180f;        
        ///////////////////////////////////////////////////////////
        string                  m_currentRegionId;
        /// <summary>
        /// Weather that drives the clouds; null when the region has no rolled weather, which stops
        /// new clouds from spawning.
        /// </summary>
        MapWeatherParams        m_currentWeather;
        /// <summary>
        /// While true, region changes, day changes and Update leave m_currentWeather as
        /// ForceWeather set it.
        /// </summary>
        bool                    m_forceWeather = false;
        float                   m_currentPrecipitationIntensity;
        /// <summary>
        /// Current target cloud count, stepped toward the weather's cloudIntensity and truncated to
        /// an int when spawning.
        /// </summary>
        float                   m_currentCloudIntensity;
        /// <summary>
        /// Time.time of the last cloud update; because it starts at 0, the first update runs once
        /// half a second of game time has passed.
        /// </summary>
        float                   m_lastWeatherUpdate = 0;
        /// <summary>
        /// How far m_currentCloudIntensity may move toward its target on each UpdateClouds call.
        /// </summary>
        [SerializeField]
        float                   m_weatherTransitionSpeed 		= 3f;                 
        /// <summary>
        /// Camera world position sampled at the start of UpdateClouds and read later by the
        /// perimeter search and IsOffCamera.
        /// </summary>
        Vector3                 m_currentCameraPos;
        ///////////////////////////////////////////////////////////      
        WorldMap                worldMap { get; set; }
        /// <summary>
        /// Indexed [x][z], with one array per X column; built in Start.
        /// </summary>
        List<WorldMapWeatherNode[]> weatherNodes { get; set; }
        /// <summary>
        /// World-space camera bounds captured in Start; the origin anchors cell 0,0.
        /// </summary>
        Vector3                 spawnGridOrigin { get; set; }   
        Vector3                 spawnGridMax { get; set; }   
        int                     spawnGridNumXNodes { get; set; }
        int                     spawnGridNumZNodes { get; set; }
        
        /// <summary>
        /// For each region, how often each weather entry has been picked since the last reset, in
        /// the same order as the region's weatherEntries.
        /// </summary>
        Dictionary<string, List<int>> weatherSpawnedStats { get; set; }
        /// <summary>
        /// Latest rolled weather per region; a region with no weather patterns has no entry.
        /// </summary>
        Dictionary<string, MapWeatherParams> regionWeatherParams { get; set; }

        /// <summary>
        /// Every cloud the manager owns; ClearCloud removes one from here and destroys it.
        /// </summary>
        List<WorldMapCloud>     cloudsList  { get; set; }
        List<GameObject>        precipitationList { get; set; }

        //**********************************************************************
        void Awake()
        {
            // Registers the singleton and creates the collections in Awake so they exist before
            // any Start runs; m_weatherLayer must be assigned in the inspector.
            RegisterSingletonInstance(this);
            worldMap                = gameObject.GetComponent<WorldMap>();
            weatherSpawnedStats     = new Dictionary<string, List<int>>();
            regionWeatherParams     = new Dictionary<string, MapWeatherParams>();
            cloudsList              = new List<WorldMapCloud>();
            precipitationList       = new List<GameObject>();
            m_weatherLayerTransform = m_weatherLayer.transform;
        }

        //**********************************************************************
        void Start()
        {
            // Node counts are truncated, so a trailing partial cell is dropped: a bounds width of
            // 1000 gives 1000 / 120 = 8.33, so 8 columns.
            spawnGridOrigin         = worldMap.camera.minBoundsWorld;
            spawnGridMax            = worldMap.camera.maxBoundsWorld;
            float spawnY            = worldMap.camera.cachedTransform.position.y;
            Vector3 size            = spawnGridMax - spawnGridOrigin;
            spawnGridNumXNodes      = (int)(size.x / SpawnGridXCellSize);
            spawnGridNumZNodes      = (int)(size.z / SpawnGridYCellSize);
            //initialize the weather grid
            weatherNodes            = new List<WorldMapWeatherNode[]>();
            for(int x = 0; x < spawnGridNumXNodes; ++x)
            {
                weatherNodes.Add(new WorldMapWeatherNode[spawnGridNumZNodes]);
                for(int z = 0; z < spawnGridNumZNodes; ++z)
                {
                    weatherNodes[x][z]          = new WorldMapWeatherNode();
                    Vector3 localPos            = new Vector3(x * SpawnGridXCellSize, spawnY, z * SpawnGridYCellSize);
                    // Nodes sit at the camera's height in world space and are then converted into
                    // the weather layer's local space, the space cloud positions are later written
                    // in.
                    Vector3 pos                 = m_weatherLayerTransform.InverseTransformPoint(localPos + spawnGridOrigin);
                    weatherNodes[x][z].position = pos;
                }
            }   

            //determine weather from every region
            foreach(string id in worldMap.regionNodes.Keys)
            {
                // Rolls an initial weather for each region so SetWeatherByRegion has something to
                // find before the first day change.
                GenerateWeatherForRegion(id);
            }
            // Both day events reroll every region; the location event tracks the player's region.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("RestDayChange", OnDayChanged);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("GametimeDayChange", OnDayChanged);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("WorldMapLocationChange", OnLocationChanged);   
        }
        
        //**********************************************************************
        void OnDestroy()
        {
            // Removes the three listeners registered in Start.
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("RestDayChange", OnDayChanged);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("GametimeDayChange", OnDayChanged);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("WorldMapLocationChange", OnLocationChanged);
            DeregisterSingletonInstance(this);
        }     
        //**********************************************************************
        void GenerateWeatherForRegion(string regionId)
        {

            // Draws a weather entry from a weighted bag without replacement: an entry can win at
            // most its weight times before the counts reset, so its chance is its remaining weight
            // over the total remaining. Regions with no record or no weatherPatterns are skipped.
            MapRegionRecord location = BaseRecord<MapRegionRecord>.Find(regionId);
            if(location != null && location.weatherPatterns != null)
            {
                MapWeatherEntry[] weatherSlots = location.weatherPatterns.weatherEntries;
                // The count list is created once per region with one zero per entry, and its order
                // matches weatherEntries from then on.
                if(!weatherSpawnedStats.ContainsKey(regionId))
                {
                    List<int> spawns = new List<int>();                
                    foreach(MapWeatherEntry entry in weatherSlots)
                    {
                        spawns.Add(0);
                    }
                    weatherSpawnedStats[regionId] = spawns;
                }
                int totalWeight = 0;
                foreach(MapWeatherEntry entry in weatherSlots)
                {
                    totalWeight += entry.weight;
                }
                // Subtracting the picks so far leaves the total remaining weight.
                List<int> current = weatherSpawnedStats[regionId];
                for(int i = 0; i < current.Count; ++i)
                {
                    totalWeight -= current[i];
                }
                // When all weight is used up, the counts go back to zero.
                if(totalWeight == 0)
                {
                    for(int i = 0; i < current.Count; ++i)
                    {
                        current[i] = 0;
                    }
                }
                // Walks the entries and subtracts each remaining weight from the top; the entry
                // whose step brings the target to or below rand wins. With weights 3 and 1 and no
                // picks, the total is 4. After entry 0 the target is 1, so rand 1 to 3 picks it (3
                // in 4), and rand 0 falls through to entry 1 at target 0.
                int rand = Random.Range(0, totalWeight);
                int targetWeight = totalWeight;
                for(int i = 0; i < current.Count; ++i)
                {
                    MapWeatherEntry entry = weatherSlots[i];
                    targetWeight -= (entry.weight - current[i]);
                    if(rand >= targetWeight)
                    {   
                        regionWeatherParams[regionId] = entry.weatherParams;
                        ++current[i];
                        // The clamp stops a count from exceeding its weight, so remaining weight
                        // never goes negative.
                        current[i] = System.Math.Min(current[i], entry.weight);
                        break;
                    }
                }
            }
        }

        //**********************************************************************
        void OnLocationChanged(GenericContainer data)
        {
            // The region id arrives under "regionId" and is kept for day changes,
            // ClearForcedWeather and Update.
            if(data.Get("regionId", out m_currentRegionId))
            {
                SetWeatherByRegion(m_currentRegionId);
            }
        }
        //**********************************************************************
        void SetWeatherByRegion(string regionId)
        {
            // A forced weather wins over region lookups; a null or unknown region clears the
            // weather, which lets the clouds thin out.
            if(!m_forceWeather)
            {
                if(regionId != null && regionWeatherParams.ContainsKey(regionId))
                {
                    m_currentWeather = regionWeatherParams[regionId];
                }
                else
                {
                    m_currentWeather = null;
                }
                
            }
        }

        //**********************************************************************
        void OnDayChanged(GenericContainer data)
        {   
            // Rerolls every region and reapplies the player's region; while weather is forced
            // nothing is rerolled, so pick counts do not advance.
            if(!m_forceWeather)
            {
                //determine weather from every region
                foreach(string id in worldMap.regionNodes.Keys)
                {
                    GenerateWeatherForRegion(id);
                }
                if(m_currentRegionId != null)
                {
                    SetWeatherByRegion(m_currentRegionId);
                }
            }
        }

        //**********************************************************************
        public void ForceWeather(MapWeatherParams weather)
        {
            // Pins this weather until ClearForcedWeather; Update keeps calling SetWeatherByRegion,
            // but that returns early.
            m_currentWeather = weather;
            m_forceWeather = true;
        }

        //**********************************************************************
        public void ClearForcedWeather()
        {
            m_forceWeather = false;
            // Falls back at once to the player's last known region.
            SetWeatherByRegion(m_currentRegionId);
        }

        //**********************************************************************
        List<WorldMapWeatherNode> CollectPerimiterNodesForCamera()
        {
            // Returns the on-grid cells on the border of the 9 by 9 window: the two side columns
            // always, and the top and bottom rows with a 6 in 10 chance per cell. Corner cells can
            // be added twice, which doubles their odds of being picked, and an empty list means
            // the window lies off the grid.
            List<WorldMapWeatherNode> result = new List<WorldMapWeatherNode>();
            int xPos = 0;
            int zPos = 0;
            ConvertWorldPositionToXZ(m_currentCameraPos, out xPos, out zPos);
            // Example: a camera at cell (5, 3) gives columns 1 to 9 and rows 3 to 11.
            zPos = zPos + SpawnGridYOffset;
            int xMin = xPos - SpawnGridXSlotsFromCenter;
            int xMax = xPos + SpawnGridXSlotsFromCenter;
            int zMin = zPos - SpawnGridZSlotsFromCenter;
            int zMax = zPos + SpawnGridZSlotsFromCenter;
            for(int x = xMin; x <= xMax; ++x)
            {
                for(int z = zMin; z <= zMax; ++z)
                {
                    if((x >= 0 && z >= 0) && (x < spawnGridNumXNodes && z < spawnGridNumZNodes))
                    {
                        if(x == xMin || x == xMax)
                        {
                            //add to list
                            result.Add(weatherNodes[x][z]);
                        }
                        // A number is drawn for every on-grid cell, interior ones too; only 4 to 9
                        // let a top or bottom row cell in.
                        int rand = Random.Range(0, 10);
                        if(rand >= 4)
                        {
                            if(z == zMin || z == zMax)
                            {
                                //add to list
                                result.Add(weatherNodes[x][z]);
                            }
                        }
                    }
                }
            }
            return result;
        }

        //**********************************************************************
        int SortWeatherNodesByDensity(WorldMapWeatherNode n1, WorldMapWeatherNode n2)
        {
            // Sorts ascending by cloudDensity, so the least crowded node comes first.
            if(n1.cloudDensity > n2.cloudDensity) return 1;
            else if(n1.cloudDensity < n2.cloudDensity) return -1;
            return 0;
        }

        //**********************************************************************
        Vector3 GetRandomCloudStartPosition()
        {
            
            // Returns Vector3.zero when no perimeter node lies on the grid.
            List<WorldMapWeatherNode> nodes = CollectPerimiterNodesForCamera();
            Vector3 result = Vector3.zero;
            if(nodes.Count > 0)
            {
                nodes.Sort(SortWeatherNodesByDensity);
                int index = 0;
                index = nodes.Count - 1;
                // Walking down from the end, nodes denser than nodes[0] are dropped, so the pick
                // is made among the least crowded nodes.
                for(; index > 0; --index)
                {
                    if(nodes[index].cloudDensity > nodes[0].cloudDensity)
                    {
                        nodes.Remove(nodes[index]);
                    }
                }
                index = Random.Range(0, nodes.Count);
                result = nodes[index].position;
                // Jitter spreads clouds around the node point on X and Y, while Z is replaced
                // rather than jittered.
                result.x += Random.Range(-CloudPositionXOffsetRange, CloudPositionXOffsetRange);
                result.y += Random.Range(-CloudPositionYOffsetRange, CloudPositionYOffsetRange);
                result.z = m_defaultCloudZ;
                if(m_currentWeather != null)
                {
                    // Places the cloud between m_defaultCloudZ minus cloudZMaxOffset and minus
                    // cloudZMinOffset; with -180, 10 and 40 that is -220 to -190.
                    result.z -=  Random.Range(m_currentWeather.cloudZMinOffset, m_currentWeather.cloudZMaxOffset);
                }
            }
            return result;
        }

        //**********************************************************************
        bool IsOffCamera(Transform element)
        {
            // Compares the element's world position with the cached camera position, on X and on
            // Y. Example: a camera at Y 600 is lowered to 320, so clouds count as on camera
            // between Y 45 and 595.
            Vector3 camPos = m_currentCameraPos;
            Vector3 pos = element.position;
            camPos.y = camPos.y - CameraYOffset;

            //camera is as displayed in the perspective of UI, offset the world view
            //to compensate for how camera perceives the world view
            //left
            if(pos.x < camPos.x - CameraWidthOutOfBounds)
            {
                return true;
            }
            //right
            if(pos.x > camPos.x + CameraWidthOutOfBounds)
            {
                return true;
            }
            //top
            if(pos.y < camPos.y - CameraHeightOutOfBounds)
            {
                return true;
            }
            //bottom
            if(pos.y > camPos.y + CameraHeightOutOfBounds)
            {
                return true;
            }
            return false;
        }

        //**********************************************************************
        void ClearCloud(WorldMapCloud cloud)
        {
            // Removes the cloud from the tracking list as well as destroying it, so the count
            // checked in UpdateClouds drops at once.
            cloudsList.Remove(cloud);
            Destroy(cloud.gameObject);
        }

        //**********************************************************************
        void ConvertWorldPositionToXZ(Vector3 pos, out int x, out int z)
        {
            // Rounds to the nearest cell rather than down: 190 units past the origin on X is 190 /
            // 120 = 1.58, so cell 2. Results can fall outside the grid.
            pos = pos - spawnGridOrigin;
            x = Mathf.RoundToInt(pos.x / SpawnGridXCellSize);
            z = Mathf.RoundToInt(pos.z / SpawnGridYCellSize);
        }
        //**********************************************************************
        WorldMapWeatherNode GetNodeAtXZ(int x, int z)
        {
            // Returns null for any index outside the grid.
            if(x >= 0 && x < spawnGridNumXNodes &&
                z >= 0 && z < spawnGridNumZNodes)
            {
                return weatherNodes[x][z];
            }
            return null;
        }

        //**********************************************************************
        void AssignCloudToItsNearestNode(WorldMapCloud cloud)
        {
            // Each cloud adds 2 to the density of the node nearest its world position; clouds off
            // the grid add nothing anywhere.
            Vector3 cloudPos = cloud.transform.position;            
            int xPos = 0;
            int zPos = 0;
            ConvertWorldPositionToXZ(cloudPos, out xPos, out zPos);
            WorldMapWeatherNode node = GetNodeAtXZ(xPos, zPos);
            if(node != null)
            {
                node.cloudDensity += 2;
            }

        }

        //**********************************************************************
        int GetZDepthForPosition(Vector3 pos)
        {
            // Copying pos's X and Y into gridMax leaves only the Z difference, so the result is
            // the absolute difference between spawnGridMax.z and pos.z, truncated; a max Z of 1000
            // and a pos Z of 640.7 give 359.
            Vector3 gridMax = spawnGridMax;
            gridMax.x = pos.x;
            gridMax.y = pos.y;
            return (int)Vector3.Magnitude(gridMax - pos);
        }

        //**********************************************************************  
        void UpdateClouds(bool immediate = false)
        {
            // The camera position is refreshed first because the perimeter search and IsOffCamera
            // read it later in this call.
            m_currentCameraPos = worldMap.camera.cachedTransform.position;
            for(int x = 0; x < spawnGridNumXNodes; ++x)
            {
                for(int z = 0; z < spawnGridNumZNodes; ++z)
                {
                    // Densities are rebuilt from scratch on each call, from the clouds in
                    // cloudsList.
                    weatherNodes[x][z].cloudDensity = 0;
                }
            }
            foreach(WorldMapCloud cloud in cloudsList)
            {
                AssignCloudToItsNearestNode(cloud);
            }
            // With immediate set, only the intensity is zeroed; no cloud is spawned, moved or
            // removed on that call.
            if(immediate)
            {
                m_currentCloudIntensity = 0;
            }
            else
            {
                // Steps toward the weather's cloudIntensity by m_weatherTransitionSpeed; at 3 per
                // half-second update, rising from 0 to 20 takes 7 calls (3, 6 … 18, 20), about 3.5
                // s. With no weather the target is 0.
                float cloudIntensity = m_currentWeather != null? m_currentWeather.cloudIntensity : 0;
                if(m_currentCloudIntensity < cloudIntensity)
                {
                    m_currentCloudIntensity = System.Math.Min(m_currentCloudIntensity + m_weatherTransitionSpeed, cloudIntensity);
                }
                else if(m_currentCloudIntensity > cloudIntensity)
                {
                    m_currentCloudIntensity = System.Math.Max(m_currentCloudIntensity - m_weatherTransitionSpeed, cloudIntensity);
                }

                // Only clouds that are dead or outside the camera box can be reused or destroyed,
                // so visible clouds are not cut off.
                List<WorldMapCloud> candidateRemovals = cloudsList.FindAll(c => !c.isAlive || IsOffCamera(c.transform));
                if(m_currentWeather != null && m_currentWeather.cloudPrefabs.Count > 0)
                {
                    if(candidateRemovals.Count > 0)
                    {
                        // Walking backward lets a reused cloud leave candidateRemovals without
                        // shifting the entries still to be visited. A cloud is reused only if it
                        // came from one of the current weather's prefabs, matched by the instance
                        // ID stored when it spawned.
                        int removalIndex = candidateRemovals.Count - 1;
                        WorldMapCloud cloud = null;
                        while(removalIndex >= 0)
                        {
                            cloud = candidateRemovals[removalIndex--];
                            //if its the same prefab repurpose the cloud
                            if(m_currentWeather.cloudPrefabs.FindIndex(c => c.GetInstanceID() == cloud.prefabId) != -1)
                            {
                                // Unparenting, setting the position and reparenting with
                                // worldPositionStays false makes the node's layer-local position
                                // the cloud's local position in the weather layer.
                                cloud.cachedTransform.SetParent(null, false);
                                cloud.cachedTransform.position = GetRandomCloudStartPosition();
                                cloud.cachedTransform.SetParent(m_weatherLayerTransform, false);
                                cloud.Reset();
                                cloud.SetZDepth(GetZDepthForPosition(cloud.cachedTransform.position));
                                // Reused clouds leave the candidate list so the trim loop below
                                // cannot destroy them.
                                candidateRemovals.Remove(cloud);
                            }
                        }
                    }   
                    // Spawns until the count reaches the intensity truncated to an int.
                    while(cloudsList.Count < (int)m_currentCloudIntensity)
                    {
                        int rand = Random.Range(0, m_currentWeather.cloudPrefabs.Count);
                        GameObject prefab = Instantiate(m_currentWeather.cloudPrefabs[rand]);
                        if(prefab != null)
                        {
                            WorldMapCloud cloud = prefab.GetComponent<WorldMapCloud>();
                            if(cloud == null)
                            {
                                // Prefabs without a WorldMapCloud get one added, so every spawned
                                // object can be tracked.
                                cloud = prefab.AddComponent<WorldMapCloud>();
                            }
                            cloud.cachedTransform.position = GetRandomCloudStartPosition();
                            cloud.cachedTransform.SetParent(m_weatherLayerTransform, false);
                            cloud.Reset();
                            cloud.SetZDepth(GetZDepthForPosition(cloud.cachedTransform.position));
                            // Records the source prefab's instance ID so later calls can match
                            // this cloud for reuse.
                            cloud.prefabId = m_currentWeather.cloudPrefabs[rand].GetInstanceID();
                            cloud.windPower = m_currentWeather.windStength;
                            cloudsList.Add(cloud);
                        }
                    }                    
                }
                // Destroys leftover candidates from the front while the count is above target.
                // This also runs when there is no weather, which is how clouds thin out after a
                // weather clears.
                while(cloudsList.Count > m_currentCloudIntensity && candidateRemovals.Count > 0)
                {
                    WorldMapCloud cloud = candidateRemovals[0];
                    ClearCloud(cloud);
                    candidateRemovals.Remove(cloud);
                }
            }
        }
        //**********************************************************************  
        void UpdatePrecipitation(bool immediate = false)
        {
            // With immediate set the intensity is zeroed; otherwise each call covers a
            // Time.deltaTime fraction of the gap to the weather's precipitationIntensity, which
            // needs m_currentWeather to be set.
            if(immediate)
            {
                m_currentPrecipitationIntensity = 0;
            }
            else
            {
                m_currentPrecipitationIntensity = Mathf.Lerp(m_currentPrecipitationIntensity, m_currentWeather.precipitationIntensity, Time.deltaTime);
            }
        }
        
        //**********************************************************************
        void Update()
        {
            // Chooses the weather source every frame: while the player moves the camera, the
            // visible region's weather is previewed, otherwise the player's own region is used.
            if(!m_forceWeather && BehaviourSingleton<WorldMapPlayer>.Exists && 
                BehaviourSingleton<WorldMapPlayer>.Instance.isMovingCamera &&
                worldMap.visibleRegion != null)
            {
                SetWeatherByRegion(worldMap.visibleRegion.id);
            }
            else 
            {
                SetWeatherByRegion(m_currentRegionId);
            }
            // Cloud work runs once per WeatherUpdateInterval, which also sets how often the
            // intensity ramp steps.
            if(m_lastWeatherUpdate + WeatherUpdateInterval < Time.time)
            {
                UpdateClouds();
                m_lastWeatherUpdate = Time.time;
            }
        }
    }
}
