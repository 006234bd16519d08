/*
 * Plays a randomly chosen story line, optionally limited to actors whose heroes are in the current
 * party, and waits until the popup is ready to proceed. OnEnter filters the inspector list, picks
 * an entry with Random.Range, plays an optional silent listener opposite, then the line. OnUpdate
 * finishes on readyToProceed. If filtering leaves nothing, the action finishes without playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Story random (character dialogue) popup from list")]
    public class ShowStoryPopupRandom : FsmStateAction
    {
        [System.Serializable]
        public class StoryLine
        {
            public StoryActorRecord.Actor actor;
            public StoryPopupManager.Style style;
            public string line = string.Empty;
        }

        [HideInInspector]
        public StoryLine[] lines;

        [Tooltip("What position is the character in?")]
        public StoryPopupManager.CharacterPosition position;

        [Tooltip("Only pick from actors currently in party")]
        public bool onlyInParty;

        [Tooltip("Show character opposite to this one, listening to line.")]
        public bool showListener;

        [HideInInspector]
        [Tooltip("Which character says this line.")]
        public StoryActorRecord.Actor listeningActor;

        /// <summary>
        /// Cache of story actors for party heroes, filled on the first IsInParty call and cleared
        /// only by Reset, so it is reused on later entries of the state.
        /// </summary>
        private List<StoryActorRecord> m_partyHeroesActors;

        public override void Reset()
        {
            lines = new StoryLine[0];
            position = StoryPopupManager.CharacterPosition.Left;
            onlyInParty = false;
            m_partyHeroesActors = null;
        }

        /// <summary>
        /// Builds the cache by lowercasing each party hero's record id and looking up a
        /// StoryActorRecord, skipping heroes with no matching record; actorEnum is then matched by
        /// a linear scan.
        /// </summary>
        private bool IsInParty(StoryActorRecord.Actor actorEnum)
        {
            if (m_partyHeroesActors == null)
            {
                m_partyHeroesActors = new List<StoryActorRecord>();
                foreach (var actor in GameState.Instance.GetPartyHeroes())
                {
                    StoryActorRecord actorRecord = StoryActorRecord.Find(actor.record.id.ToLower());
                    if (actorRecord != null)
                    {
                        m_partyHeroesActors.Add(actorRecord);
                    }
                }
            }

            foreach (var record in m_partyHeroesActors)
            {
                if (record.actorEnum == actorEnum)
                {
                    return true;
                }
            }

            return false;
        }

        public override void OnEnter()
        {
            StoryLine line = null;

            List<StoryLine> linesToShow = new List<StoryLine>();

            foreach (var storyLine in lines)
            {
                // With onlyInParty off every line is kept and IsInParty is not called.
                if (onlyInParty && !IsInParty(storyLine.actor))
                {
                    continue;
                }
                linesToShow.Add(storyLine);
            }

            if (linesToShow.Count > 0)
            {
                // Random.Range with ints excludes the maximum, so 4 kept lines give an index from
                // 0 to 3.
                int index = UnityEngine.Random.Range(0, linesToShow.Count);
                line = linesToShow[index];
            }

            if (line != null)
            {
                if (showListener && listeningActor != StoryActorRecord.Actor.None)
                {
                    // The listener sits opposite: Left gives Right, and any other position gives
                    // Left.
                    StoryPopupManager.CharacterPosition listenerPos = position == StoryPopupManager.CharacterPosition.Left ? StoryPopupManager.CharacterPosition.Right : StoryPopupManager.CharacterPosition.Left;
                    StoryPopupManager.Instance.PlayLine(listeningActor, listenerPos, string.Empty, StoryPopupManager.Style.Normal, StoryPopupManager.TextType.NoText);
                    StoryPopupManager.Instance.Proceed(true, true);
                }

                StoryPopupManager.Instance.PlayLine(line.actor, position, line.line, line.style, StoryPopupManager.TextType.Normal);

            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            if (StoryPopupManager.Instance.readyToProceed)
            {
                Finish();
            }
        }
    }
}
