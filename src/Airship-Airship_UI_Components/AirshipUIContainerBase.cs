/*
 * Serializable settings classes. FocusAllowedMovement holds per-direction focus-move blocks and
 * focus options, with hard focus direction on by default. ScrollingProperties holds the scroll
 * toggle, the scroll bars and the arrow objects.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	[Serializable]
	class FocusAllowedMovement
	{
		public bool blockFocusMoveUp;
		public bool blockFocusMoveDown;
		public bool blockFocusMoveLeft;
		public bool blockFocusMoveRight;

		public bool SelfFocusOnClosestChild;

		public bool hardFocusDirection = true;
	}

	[Serializable]
	class ScrollingProperties
	{
		public bool scrollEnabled;
		public Scrollbar verticalScrollBar;
		public Scrollbar horizontalScrollBar;
		public GameObject leftArrow;
		public GameObject rightArrow;
		public GameObject upArrow;
		public GameObject downArrow;
	}
}
