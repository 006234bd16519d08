/*
 * Plays one line picked at random from an inspector-filled list, using the chosen entry's actor
 * and style with the shared position and text type. It finishes in OnEnter in every case, so the
 * FSM moves on while the line is still playing.
 */
using System;
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Story random story popup from list")]
    public class ShowNPCSpeakingRandom : FsmStateAction
    {
        [System.Serializable]
        public class StoryLine
        {
            public StoryActorRecord.Actor actor;
            public StoryPopupManager.Style style;
            public string line = string.Empty;
        }

        /// <summary>
        /// Hidden from the default inspector; Reset sets it to an empty array, and an empty list
        /// plays nothing.
        /// </summary>
        [HideInInspector]
        public StoryLine[] lines;

        [Tooltip("What position is the character in?")]
        public StoryPopupManager.CharacterPosition position;

        [Tooltip("Way to show text")]
        public StoryPopupManager.TextType textType;

        [Tooltip("Interrupt audio on Story Popups close?")]
        public bool interruptOnClose = true;

        public override void Reset()
        {
            lines = new StoryLine[0];
            position = StoryPopupManager.CharacterPosition.Left;
        }

        public override void OnEnter()
        {
            if (lines.Length > 0)
            {
                // Unity's integer Random.Range excludes the maximum, so with 3 lines the index is
                // 0, 1 or 2.
                int index = UnityEngine.Random.Range(0, lines.Length);
                var line = lines[index];
                StoryPopupManager.Instance.PlayLine(line.actor, position, line.line, StoryPopupManager.Mode.Normal, textType, line.style, true, false);
                StoryPopupManager.Instance.Proceed(true, interruptOnClose);
            }
            Finish();
        }
    }
}
