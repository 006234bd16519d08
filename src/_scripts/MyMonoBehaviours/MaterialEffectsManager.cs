/*
 * Plays footstep-style audio and spawns VFX when a "footfallEffect" event arrives. At Start the
 * inspector lists are flattened into two lookups: material name to material type, and material
 * type to its definition. Each request resolves a material, either supplied or found by a downward
 * raycast under the object, and maps it through both lookups. It then picks the first effect
 * definition whose distance limit covers the gap between the object and the effect position, and
 * throttles per source object using that definition's interval. A per-object last-played time
 * dictionary carries state between requests, and LateUpdate prunes entries whose objects were
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using BCDungeon;

namespace BC
{
    public class MaterialEffectsManager : MonoBehaviour
    {
        [System.Serializable]
        public enum MaterialType
        {
            Default,
            Water,
            Snow,
            Metal,
            Wood,
        }

        [System.Serializable]
        public class MaterialDefinition
        {
            public MaterialType type;
            /// <summary>
            /// Materials are matched later by name only, so distinct Material assets sharing a name
            /// map to the same type; a material listed under several definitions keeps the type of
            /// the last one processed.
            /// </summary>
            public List<Material> materials = new List<Material>();
        }
        [System.Serializable]
        public class EffectDefinition
        {
            public float maxDistanceFromFeet = 10.0f;
            /// <summary>
            /// Squared so it can be compared directly with sqrMagnitude without a square root, e.g.
            /// a limit of 10 gives 100.
            /// </summary>
            public float maxDistFromFeetSq { get { return maxDistanceFromFeet * maxDistanceFromFeet; } }
            /// <summary>
            /// Minimum seconds between effects from the same source object; 0 never blocks, since
            /// the elapsed time is never below zero.
            /// </summary>
            public float effectIntervalSeconds;
            /// <summary>
            /// A blank name skips audio for this definition.
            /// </summary>
            public string wwiseEventName;
            public GameObject vfxPrefab;
        }
        [System.Serializable]
        public class TypeDefinition
        {
            public MaterialType type;
            public List<EffectDefinition> effectDefinitions = new List<EffectDefinition>();
        }

        [SerializeField]
        private List<MaterialDefinition> m_materialDefinitions = new List<MaterialDefinition>();
        [SerializeField]
        private List<TypeDefinition> m_typeDefinitions = new List<TypeDefinition>();


        /// <summary>
        /// Filled from m_typeDefinitions at Start; a type listed twice keeps the last definition.
        /// </summary>
        private Dictionary<MaterialType, TypeDefinition>    m_typeMappings  = new Dictionary<MaterialType, TypeDefinition>();
        private Dictionary<string, MaterialType>    m_materialMappings = new Dictionary<string, MaterialType>();
        /// <summary>
        /// Keyed by the requesting GameObject; a destroyed key compares equal to null under Unity's
        /// overloaded == and is removed in LateUpdate.
        /// </summary>
        private Dictionary<GameObject, float>       m_sourceObjectLastEffectPlayedTimes     = new Dictionary<GameObject, float>();


        static private MaterialEffectsManager current { get; set; }
        private LayerMask raycastMask { get; set; }



        #region Monobehaviour
        private void Awake()
        {
            string[] ignoreMaskNames = new string[] { "DungeonAI", "Player" };
            // The ground raycast ignores the DungeonAI and Player layers, so the downward ray
            // passes through characters instead of reporting them as ground.
            raycastMask = ~LayerMask.GetMask( ignoreMaskNames );
        }

        void OnDestroy()
        {
            // Mirrors the registration in Start, using the same event name and handler method.
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "footfallEffect", new UnityEngine.Events.UnityAction<GenericContainer>( effectsRequestHandler ) );
        }

        private void Start()
        {
            // The lookups are built before listening, so no request is handled against empty
            // dictionaries.
            initInternalData();
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "footfallEffect", new UnityEngine.Events.UnityAction<GenericContainer>( effectsRequestHandler ) );
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if( current == this )
            {
                current = null;
            }
        }

        private void LateUpdate()
        {
            // cleanup game objects that are destroyed
            List<GameObject> nullKeys = null;
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws.
            foreach( KeyValuePair<GameObject, float> pair in m_sourceObjectLastEffectPlayedTimes )
            {
                if( pair.Key == null )
                {
                    if( nullKeys == null )
                        nullKeys = new List<GameObject>();
                    nullKeys.Add( pair.Key );
                }
            }
            if( nullKeys != null )
            {
                foreach( GameObject key in nullKeys )
                {
                    m_sourceObjectLastEffectPlayedTimes.Remove( key );
                }
            }
        }
        #endregion

        private void initInternalData()
        {
            // material mappings
            foreach( MaterialDefinition matDef in m_materialDefinitions )
            {
                foreach (Material mat in matDef.materials)
                {
                    m_materialMappings[mat.name] = matDef.type;
                }
            }

            // type mappings
            foreach( TypeDefinition typeDef in m_typeDefinitions )
            {
                m_typeMappings[typeDef.type] = typeDef;
            }
        }

        /// <summary>
        /// The "gameObject" entry is required; a request without it is ignored.
        /// </summary>
        private void effectsRequestHandler( GenericContainer requestInfo )
        {
            GameObject gameObject;
            if( !requestInfo.Get( "gameObject", out gameObject ) )
                return;

            Transform objTransform = gameObject.transform;
            Material mat;
            Vector3 position;
            Quaternion rotation;
            // if no material is provided, perform our own material lookup
            if (!requestInfo.Get( "material", out mat ))
            {
                // try to get material from ground beneath footstep
                RaycastHit hitInfo;
                // The ray starts 3 units above the object along its own up axis and runs 5 units
                // down, so it finds ground from 3 units above to 2 units below the object's
                // origin.
                if (!Physics.Raycast(objTransform.position + objTransform.up * 3.0f, -objTransform.up, out hitInfo, 5.0f, raycastMask))
                    return;

                // Only a MeshRenderer on the hit collider's own object is read, and sharedMaterial
                // is its first material; any other surface produces no effect.
                MeshRenderer meshRenderer = hitInfo.collider.gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer == null)
                    return;

                mat = meshRenderer.sharedMaterial;
                if (mat == null)
                    return;
                
                // The effect is placed where the ray hit and oriented like the object.
                position = hitInfo.point;
                rotation = objTransform.rotation;
            }
            // otherwise get the effect information from the provided weapons
            else
            {
                // get the position at which to spawn the VFX
                if (!requestInfo.Get( "position", out position ))
                    return;

                // get the rotation at which to spawn the VFX
                if (!requestInfo.Get( "rotation", out rotation ))
                    rotation = Quaternion.identity;
            }

            // get the mapping, if one exists
            MaterialType matType;
            if( !m_materialMappings.TryGetValue( mat.name, out matType ) )
            {
                return;
            }

            // get the type definition setup if and only if our mapping exists
            TypeDefinition typeDef;
            if( !m_typeMappings.TryGetValue( matType, out typeDef ) )
            {
                return;
            }

            // find the effects information appropriate for the object's distance
            EffectDefinition applicableEffectDef = null;
            Vector3 actorFeet = objTransform.position;
            // Definitions are tried in list order and the first whose limit exceeds the distance
            // wins. With limits 2 and 10 and an effect 5 units away, 25 < 4 fails and 25 < 100
            // succeeds, so the second is used.
            foreach( EffectDefinition effectDef in typeDef.effectDefinitions )
            {
                if( (actorFeet - position).sqrMagnitude < effectDef.maxDistFromFeetSq )
                {
                    applicableEffectDef = effectDef;
                    break;
                }
            }

            // if none found, don't play the effect
            if( applicableEffectDef == null )
            {
                return;
            }

            // make sure enough time has passed since the object last played the footstep sound for this material
            float curTime = Time.time;
            // The timestamp is per object, not per material. Example: interval 0.3, last play at
            // 1.0, request at 1.2 gives 0.2 < 0.3, so it is skipped. The time is not updated on a
            // skip, so a request at 1.35 plays.
            if( m_sourceObjectLastEffectPlayedTimes.ContainsKey( gameObject ) &&
                curTime - m_sourceObjectLastEffectPlayedTimes[gameObject] < applicableEffectDef.effectIntervalSeconds )
            {
                return;
            }
            // record the time that this object played the footstep sound for the material type
            m_sourceObjectLastEffectPlayedTimes[gameObject] = curTime;

            // play audio, if applicable
            if( !applicableEffectDef.wwiseEventName.Blank() )
            {
                // Posts the Wwise event with the source object as the emitter.
                AkSoundEngine.PostEvent( applicableEffectDef.wwiseEventName, gameObject );
            }

            if( applicableEffectDef.vfxPrefab != null )
            {
                Transform parent = null;
                // The VFX is parented to the current room's transform when a dungeon and room
                // exist, otherwise it spawns at the scene root; nothing here destroys the
                // instance.
                if( DungeonMaster.Instance.currentDungeon != null && DungeonMaster.Instance.currentDungeon.currentRoom != null )
                    parent = DungeonMaster.Instance.currentDungeon.currentRoom.cachedTransform;

                if( parent != null )
                    Object.Instantiate( applicableEffectDef.vfxPrefab, position, rotation, parent );
                else
                    Object.Instantiate( applicableEffectDef.vfxPrefab, position, rotation );
            }
        }
    }
}
