/*
 * Holds the data for one popup: title, body, optional scrollable body, button labels with their
 * callbacks, joypad default button, cancel action and an optional countdown. AddButton keeps
 * labels and callbacks paired by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

namespace BC
{
    public class PopUpInstance
    {
        public string titleText;

        public string bodyText;

        public string scrollableBody;

        public List<string> buttonLabels;
        public List<UnityAction> callbacks;

        //This will be the focus when using joypad
        public int defaultButtonIndex;

        public UnityAction onCancel;

        /// <summary>
        /// Stays -1 until SetCancelCountdown sets it.
        /// </summary>
        public float timeToCountdown = -1f;      // seconds

        public PopUpInstance()
        {
            buttonLabels = new List<string>();
            callbacks = new List<UnityAction>();
        }

        public void AddButton(string buttonText, UnityAction callback)
        {
            buttonLabels.Add(buttonText);
            callbacks.Add(callback);
        }

        public void SetCancelCountdown(float timeToCountdown)
        {
            this.timeToCountdown = timeToCountdown;
        }
    }
}
