/*
 * Makes the vendor sometimes comment on the item the player focuses in the vendor screen. A
 * "vendorItemFocused" event stores the item as pending and starts a wait. Update then makes one
 * attempt per interval, rolling a chance to speak, until a line plays or the vendor screen closes.
 * A shown line is closed after a set time, when the screen closes or the stat comparison appears,
 * and the focus handler closes any showing line when focus moves. All timing uses unscaled time,
 * so it keeps running while the game is paused.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace BC
{
	public class VendorRandomDialogueManager : MonoBehaviour 
    {
        /// <summary>
        /// Item waiting for a line; null when nothing is pending.
        /// </summary>
        private ItemInstance        m_pendingFocusedItem;
        private bool                m_lineShowing;
        private float               m_startShowLineTime;
        private float               m_lastTryShowLineTime;

        /// <summary>
        /// Seconds a line stays up, the chance of speaking per attempt, and the seconds between
        /// attempts.
        /// </summary>
        [SerializeField] private float      m_timeToShowLine                = 3.5f;
        [SerializeField] private float      m_chanceToShowLine              = 0.6f;
        [SerializeField] private float      m_waitToTryShowingLineInterval  = 2.0f;

        private void Start()
        {
            SimpleEventSystem.Instance.RegisterEventListener("vendorItemFocused", OnVendorItemFocused);
        }

        private void OnDestroy()
        {
            SimpleEventSystem.Instance.DeregisterEventListener("vendorItemFocused", OnVendorItemFocused);
        }

        private void Update()
        {
            if( m_lineShowing )
            {
                // Closes the line and drops the pending item as soon as the vendor screen hides or
                // the stat comparison is showing.
                if( !UIBehaviourSingleton<VendorsUI>.Instance.isShowing || UIBehaviourSingleton<VendorsUI>.Instance.isStatCompareShowing)
                {
                    StoryPopupManager.Instance.CloseDialogue(StoryPopupManager.CharacterPosition.Left);
                    m_pendingFocusedItem = null;
                    m_lineShowing = false;
                }
            }
            if( m_lineShowing && Slomo.HasTimePassedUnscaled( m_startShowLineTime, m_timeToShowLine ) )
            {
                StoryPopupManager.Instance.CloseDialogue(StoryPopupManager.CharacterPosition.Left);
                m_lineShowing = false;
            }
            
            // The timestamp is refreshed before each attempt, so after a failed roll the next
            // attempt waits another full interval, 2 seconds by default.
            if( m_pendingFocusedItem != null && Slomo.HasTimePassedUnscaled( m_lastTryShowLineTime, m_waitToTryShowingLineInterval ) )
            {
                if (!UIBehaviourSingleton<VendorsUI>.Instance.isShowing)
                {
                    m_pendingFocusedItem = null;
                }
                else
                {
                    m_lastTryShowLineTime = Time.unscaledTime;

                    if (TryShowLineForItem(m_pendingFocusedItem))
                    {
                        m_pendingFocusedItem = null;
                    }
                }
            }
        }

        private void OnVendorItemFocused(GenericContainer data)
        {
            ItemInstance item = null;
            if (data.Get<ItemInstance>("item", out item))
            {
                // Only vendor items start the wait, and each new focus restarts the timer, so
                // moving focus quickly keeps delaying the line.
                if( item != null && item.vendorEntry != null )
                {
                    // kick off a timer to wait between lines;
                    m_pendingFocusedItem = item;
                    m_lastTryShowLineTime = Time.unscaledTime;
                }

                // close the old line if it's up, because we don't want to be talking about an item unassociated with the item currently in focus
                if( m_lineShowing )
                {
                    StoryPopupManager.Instance.CloseDialogue(StoryPopupManager.CharacterPosition.Left);
                }
            }
        }

        private bool TryShowLineForItem(ItemInstance item)
        {
            if( !UIBehaviourSingleton<VendorsUI>.Exists || UIBehaviourSingleton<VendorsUI>.Instance.isStatCompareShowing)
            {
                return false;
            }

            // Random.Range on floats includes both ends; with the default chance of 0.6, a roll of
            // 0.45 speaks, while 0.75 fails and is retried after the interval.
            if (UnityEngine.Random.Range(0.0f, 1.0f) <= m_chanceToShowLine)
            {
                string text = null;

                VendorEntryRecord entry = VendorEntryRecord.Find(item.vendorEntry);
                if (entry != null)
                {
                    // find a random thing to say
                    System.Collections.Generic.List<string> thingsToSay;
                    // Items on sale draw from the sale lines; an empty list leaves the text null
                    // and the attempt fails.
                    if (VendorsManager.Instance.IsOnSale(entry.vendorId, item.record.id, item.vendorEntry))
                    {
                        thingsToSay = entry.thingsToSaySale;
                    }
                    else
                    {
                        thingsToSay = entry.thingsToSay;
                    }
                    if (thingsToSay.Count > 0)
                    {
                        text = thingsToSay[UnityEngine.Random.Range(0, thingsToSay.Count)];
                    }

                    // The line counts as shown only if the popup accepts it; the recorded start
                    // time drives the timed close in Update.
                    if( text != null && StoryPopupManager.Instance.PlayLine(UIBehaviourSingleton<VendorsUI>.Instance.vendorActor, StoryPopupManager.CharacterPosition.Left, text, StoryPopupManager.Style.Normal, StoryPopupManager.TextType.Compressed) )
                    {
                        m_lineShowing = true;
                        m_startShowLineTime = Time.unscaledTime;

                        return true;
                    }
                }
            }
            return false;
        }
    }
}
