/*
 * Queues combat callout texts and shows at most one every m_minimumIntervalBetween seconds at this
 * object's position, crits first. Texts come from a static pool of 40 FlyingText objects shared by
 * all managers. The first Start fills the pool, each shown text takes the next slot round-robin
 * and reuses an old slot even while it is visible, and the last manager destroyed empties the
 * pool. SpawnText can merge repeated callouts into one pending entry. The "[amount]" placeholder
 * is replaced with the final amount when the text is shown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BC;
using UnityEngine;

public class FlyingTextManager : MonoBehaviour
{
	private Queue<FlyingTextManager.QueuedText> critQueue { get; set; }

	private Queue<FlyingTextManager.QueuedText> queue { get; set; }

	private void Awake()
	{
		FlyingTextManager.s_numFlyingTextManagers++;
		this.queue = new Queue<FlyingTextManager.QueuedText>();
		this.critQueue = new Queue<FlyingTextManager.QueuedText>();
	}

	private void Start()
	{
		// Starts from the current pool size, so later managers add nothing once 40 exist.
		for (int i = FlyingTextManager.s_flyingTextItems.Count; i < 40; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.flyingTextPrefab);
			FlyingText component = gameObject.GetComponent<FlyingText>();
			component.gameObject.SetActive(false);
			FlyingTextManager.s_flyingTextItems.Add(component);
		}
	}

	private void OnDestroy()
	{
		FlyingTextManager.s_numFlyingTextManagers = Mathf.Max(FlyingTextManager.s_numFlyingTextManagers - 1, 0);
		if (FlyingTextManager.s_numFlyingTextManagers == 0)
		{
			foreach (FlyingText flyingText in FlyingTextManager.s_flyingTextItems)
			{
				if (flyingText != null)
				{
					Canvas component = flyingText.GetComponent<Canvas>();
					component.renderMode = RenderMode.ScreenSpaceCamera;
					UnityEngine.Object.Destroy(component.gameObject);
				}
			}
			FlyingTextManager.s_flyingTextItems.Clear();
		}
	}

	private void Update()
	{
		this.m_timeSinceLastText += Time.deltaTime;
		if (this.m_timeSinceLastText > this.m_minimumIntervalBetween)
		{
			FlyingTextManager.QueuedText queuedText = null;
			if (this.critQueue.Count > 0)
			{
				queuedText = this.critQueue.Dequeue();
			}
			else if (this.queue.Count > 0)
			{
				queuedText = this.queue.Dequeue();
				// An entry promoted to crit by SpawnText sits in both queues and has already left
				// through critQueue, which always drains first. Its copy here is dropped without
				// resetting the timer, so another text can show on the next frame.
				if (queuedText.isCrit)
				{
					queuedText = null;
				}
			}
			if (queuedText != null)
			{
				this.m_timeSinceLastText = 0f;
				Vector3 position = base.transform.position;
				FlyingText flyingText = FlyingTextManager.s_flyingTextItems[FlyingTextManager.s_currentTextIndex++];
				// For example, "[amount] dmg" with amount 12 becomes "12 dmg".
				string msg = queuedText.text.ToString().Replace("[amount]", queuedText.amount.ToString());
				flyingText.Init(msg, queuedText.color, queuedText.isCrit, position);
				flyingText.transform.localScale = new Vector3(this.m_textScale, this.m_textScale, this.m_textScale);
				if (FlyingTextManager.s_currentTextIndex == FlyingTextManager.s_flyingTextItems.Count)
				{
					FlyingTextManager.s_currentTextIndex = 0;
				}
			}
		}
	}

	public void SpawnText(CombatCalloutRecord combatCalloutRecord, int amount = 0, bool isCrit = false)
	{
		if (!Singleton<GlobalVars>.Instance.combatShowDamageNumbers)
		{
			return;
		}
		// When no fighter is performing and the record allows it, a callout whose id is still
		// pending is merged: its amount grows instead of a new entry being queued. A crit hit also
		// pushes a pending normal entry into critQueue. Two pending hits of 5 and 7 show once as
		// 12.
		if (combatCalloutRecord.autoCombine && BehaviourSingleton<BattleManager>.Instance.GetPerformingFighter() == null)
		{
			foreach (FlyingTextManager.QueuedText queuedText in this.critQueue)
			{
				if (queuedText.id == combatCalloutRecord.id)
				{
					queuedText.amount += amount;
					return;
				}
			}
			foreach (FlyingTextManager.QueuedText queuedText2 in this.queue)
			{
				if (queuedText2.id == combatCalloutRecord.id)
				{
					queuedText2.amount += amount;
					if (isCrit)
					{
						queuedText2.isCrit = true;
						this.critQueue.Enqueue(queuedText2);
					}
					return;
				}
			}
		}
		FlyingTextManager.QueuedText queuedText3 = new FlyingTextManager.QueuedText();
		string text = combatCalloutRecord.text;
		// A blank text queues nothing. The error is logged unless the id is "blank-callout".
		if (text.Blank())
		{
			if (combatCalloutRecord.id != "blank-callout")
			{
				Debug.LogErrorFormat("CalloutRecord id {0} text is not found", new object[]
				{
					combatCalloutRecord.id
				});
			}
			return;
		}
		queuedText3.id = combatCalloutRecord.id;
		queuedText3.text = text;
		queuedText3.amount = amount;
		queuedText3.color = combatCalloutRecord.color;
		queuedText3.isCrit = isCrit;
		if (isCrit)
		{
			this.critQueue.Enqueue(queuedText3);
			return;
		}
		this.queue.Enqueue(queuedText3);
	}

	public void SpawnText(string combatCalloutRecordID, int amount = 0, bool isCrit = false)
	{
		CombatCalloutRecord combatCalloutRecord = BaseRecord<CombatCalloutRecord>.Find(combatCalloutRecordID);
		this.SpawnText(combatCalloutRecord, amount, isCrit);
	}

	public GameObject flyingTextPrefab;

	private static List<FlyingText> s_flyingTextItems = new List<FlyingText>();

	private static int s_currentTextIndex = 0;

	private static int s_numFlyingTextManagers = 0;

	private float m_timeSinceLastText;

	public float m_minimumIntervalBetween = 0.3f;

	public float m_textScale = 0.01f;

	private class QueuedText
	{
		public string id { get; set; }

		public string text { get; set; }

		public int amount { get; set; }

		public Color color { get; set; }

		public bool isCrit { get; set; }
	}
}
