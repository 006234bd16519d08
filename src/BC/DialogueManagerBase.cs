/*
 * Queues dialogue lines and shows each one in the first free bubble from a serialized pool.
 * PlayLine enqueues a line and activates the object, and Update moves at most one queued line per
 * frame into a free bubble. ShowLineInternal counts shown bubbles and subscribes OnLineCleared to
 * the line's hidden event. That handler lowers the count and records the time when the last bubble
 * clears. DialogueBubbleLine.Clear nulls the text and raises the event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using System.Collections.Generic;

namespace BC
{
    // Used to show speech and dialogue.
	public class DialogueBubbleLine
	{
		public class LineClearedEvent : UnityEvent<DialogueBubbleLine> {}
		
		public string lineText = null;
		public float timeToShow;
		public DialogueBubbleMode mode;

		public LineClearedEvent onLineHidden = new LineClearedEvent();

		public void Clear()
		{
			lineText = null;
			onLineHidden.Invoke(this);
		}
	}

	public class DialogueManagerBase<T, L, B> : UIBehaviourSingleton<T> 
        where T : UIBehaviour
		where L : DialogueBubbleLine
        where B : DialogueSpeechBubble
    {
		[SerializeField] private List<B> speechBubbles = new List<B>();

		protected int m_bubblesShown = 0;
		protected float m_lineLastShownTime = 0.0f;
        protected B m_lineBubbleShown = null;

        protected Queue<L> lineQueue { get; set; }

        public RectTransform rectTransform { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			lineQueue = new Queue<L>();
			rectTransform = GetComponent<RectTransform>();
		}

		public bool IsShown()
		{
			return m_bubblesShown > 0;
		}

		public void OnLineCleared(DialogueBubbleLine line)
		{
			if(m_lineBubbleShown != null && m_lineBubbleShown.line == line)
				m_lineBubbleShown = null;
			
			// Clamped so extra clears cannot drive the count below zero.
			m_bubblesShown = Mathf.Max(m_bubblesShown - 1, 0);
			if(m_bubblesShown == 0 )
			{
				// Records when the last visible bubble went away.
				m_lineLastShownTime = Time.time;
			}
		}

		public void ClearAllLines()
		{
			lineQueue.Clear();

			if(IsShown() == true)
			{
				foreach(B bubble in speechBubbles)
				{
					bubble.Clear();
				}

				// The count is reset directly; any OnLineCleared calls triggered by the bubble
				// clears stay at zero because of the clamp.
				m_bubblesShown = 0;
			}
		}

        public virtual L PlayLine(L line)
        {
            m_lineLastShownTime = Time.time;
            lineQueue.Enqueue(line);

            gameObject.SetActive(true);
            gameObject.SetActive(true);

            return line;
        }

		protected virtual void ShowLineInternal(L line, B bubble)
		{
            bubble.ShowLine(line);
            // A listener is added each time the line is shown.
            line.onLineHidden.AddListener(OnLineCleared);

            m_bubblesShown ++;
			
			m_lineBubbleShown = bubble;
		}


		public virtual void Update()
		{
			if(lineQueue.Count > 0)
			{
				B bubble = speechBubbles.Find(b => !b.IsShown());
				if(bubble != null)
				{
					var line = lineQueue.Dequeue();
					// Null lines are dequeued and dropped.
					if(line != null)
                    {
                        ShowLineInternal(line, bubble);
                    }
				}
			}
		}
    }
}
