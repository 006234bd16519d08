/*
 * Plays world-map music and ambience for the region the player is in. Start subscribes to
 * location-change, combat-return and dungeon-return events and applies the current node's region;
 * OnDestroy unsubscribes and stops the audio. Every change goes through one coroutine that posts a
 * transition, waits two seconds, then posts the newest music and ambience. isChangingMusic marks a
 * pending change and stays set when the world map was not active or combat was loading. The
 * combat-return handler uses that flag to replay the sounds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace BC
{
    public class MapRegionAudioManager : MonoBehaviour
    {
        private bool m_regionSoundsSuppressed = false;
        private string m_currentAmbience = null;
        private string m_currentMusic = null;
        public bool isChangingMusic { get; private set; }

        void Start()
        {
            isChangingMusic = false;
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("ReturnToWorldMapFromDungeon", OnReturnToWorldMapFromDungeon);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("worldmapCombatComplete", OnReturnToWorldMapFromCombat);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("WorldMapLocationChange", OnLocationChanged);
            if (BehaviourSingleton<WorldMapPlayer>.Exists && BehaviourSingleton<WorldMapPlayer>.Instance.currNode != null && BehaviourSingleton<WorldMapPlayer>.Instance.currNode.regionRecord != null)
            {
                SetMusicAndAmbienceByRegion(BehaviourSingleton<WorldMapPlayer>.Instance.currNode.regionRecord.id);
            }
        }

        void OnDestroy()
        {
            AkSoundEngine.PostEvent("stop_music_ambience", gameObject);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("ReturnToWorldMapFromDungeon", OnReturnToWorldMapFromDungeon);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("worldmapCombatComplete", OnReturnToWorldMapFromCombat);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("WorldMapLocationChange", OnLocationChanged);
        }

        /// <summary>
        /// While suppressed, region changes and forced replays do nothing, and the stored names are
        /// not updated.
        /// </summary>
        public void SuppressRegionMusic(bool suppress)
        {
            m_regionSoundsSuppressed = suppress;
        }

        /// <summary>
        /// force only skips the same-names check; suppression still stops the call.
        /// </summary>
        private IEnumerator SetMusicAndAmbience(string music, string ambience, bool force = false)
        {
            if (m_regionSoundsSuppressed)
            {
                yield break;
            }
            if (!force && m_currentMusic == music && m_currentAmbience == ambience)
            {
                yield break;
            }
            m_currentMusic = music;
            m_currentAmbience = ambience;
            AkSoundEngine.PostEvent("worldmap_music_transition", gameObject);
            // A second call during the wait only updates the names. The running coroutine reads
            // the fields after its wait, so the newest pair plays: region A at 0s and region B at
            // 1s play B at 2s.
            if (isChangingMusic) yield break;
            isChangingMusic = true;
            yield return new WaitForSeconds(2.0f);
            // Sounds play only if, after the wait, the game is in world-map mode and no combat is
            // loading. Otherwise isChangingMusic stays true.
            var canPlayMusic = GameState.instanceCurrentGameMode == GameState.CurrentGameMode.WorldMap;
            if (canPlayMusic)
            {
                canPlayMusic =
                    !BehaviourSingleton<BattleTransition>.Exists ||
                    !BehaviourSingleton<BattleTransition>.Instance.loadingCombat;
                if (canPlayMusic)
                {
                    // A null name skips that event, so a region may have music without ambience or
                    // the reverse.
                    if (m_currentMusic != null)
                    {
                        AkSoundEngine.PostEvent(m_currentMusic, gameObject);
                    }
                    if (m_currentAmbience != null)
                    {
                        AkSoundEngine.PostEvent(m_currentAmbience, gameObject);
                    }
                    isChangingMusic = false;
                }
            }
        }

        private void SetMusicAndAmbienceByRegion(string regionId)
        {
            if (m_regionSoundsSuppressed)
            {
                return;
            }
            var region = MapRegionRecord.Find(regionId);
            if (region != null)
            {
                StartCoroutine(SetMusicAndAmbience(region.music, region.ambience));
            }
        }

        void OnLocationChanged(GenericContainer data)
        {
            string regionId;
            if (data.Get("regionId", out regionId))
            {
                SetMusicAndAmbienceByRegion(regionId);
            }
        }

        void OnReturnToWorldMapFromCombat(GenericContainer data)
        {
            AkSoundEngine.PostEvent("worldmap_resume_audio", gameObject);
            // A flag still set here means the last change never played. Clearing it lets the
            // forced call get past the isChangingMusic check.
            if (isChangingMusic)
            {
                //Something went wrong and there is missing music/ambience. Let's fix this.
                isChangingMusic = false;
                StartCoroutine(SetMusicAndAmbience(m_currentMusic, m_currentAmbience, true));
            }
        }

        void OnReturnToWorldMapFromDungeon(GenericContainer data)
        {
            // Always replays the stored pair, even when it is unchanged.
            StartCoroutine(SetMusicAndAmbience(m_currentMusic, m_currentAmbience, true));
        }
    }
}
