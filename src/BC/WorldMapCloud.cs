/*
 * A cloud of child sprites that drifts along x by windPower each frame. After a keep-alive span of
 * 13 to 23 unscaled seconds, it fades to zero alpha and marks itself not alive. Awake records each
 * child SpriteRenderer's sorting order so SetZDepth can shift them as a block. Reset restarts the
 * timer and colour so a faded cloud can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
	public class WorldMapCloud : MonoBehaviour
	{
		private const float	DefaultTimeToKeepAlive = 18.0f; //in seconds

		[HideInInspector]
		public int		prefabId;
		[HideInInspector]
		public float	windPower 		= 0.0f;
		private Color	m_color			= Color.white;
		private float	m_birthTime 	= 0.0f;
		private float	m_alpha			= 1.0f;
		private float	m_keepAliveTime	= 0.0f;
		private bool	m_isAlive 		= false;
		
		public Transform cachedTransform { get; set; }
		private Dictionary<SpriteRenderer, int> zOrders { get; set; }
		public float aliveTime { get { return Time.unscaledTime - m_birthTime; } }
		public bool isAlive { get { return m_isAlive; } }
		
		void Awake()
		{
			cachedTransform = transform;
			zOrders = new Dictionary<SpriteRenderer, int>();
			foreach(var spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
				zOrders.Add(spriteRenderer, spriteRenderer.sortingOrder);
			
			Reset();
		}
		
		public void Reset()
		{
			m_isAlive		    = true;
			m_birthTime		    = Time.unscaledTime;
			// The base of 18 seconds varies by up to 5 seconds either way, so clouds don't all
			// fade together.
			m_keepAliveTime		= DefaultTimeToKeepAlive + Random.Range(-5f, 5f);
			m_color			    = Color.white;
			m_alpha			    = 1.0f;
			
			foreach(var spriteRenderer in zOrders.Keys)
				spriteRenderer.color = Color.white;
		}	
		
		public void SetZDepth(int depth)
		{
			foreach(var spriteRenderer in zOrders.Keys)
				spriteRenderer.sortingOrder = depth + zOrders[spriteRenderer];
		}
		
		void Update()
		{
			if (m_isAlive)
			{
				if (aliveTime > m_keepAliveTime)
				{
					// The fade is per frame, not per second: 0.005 per frame takes 200 frames from
					// full alpha to zero.
					m_alpha = Mathf.Max(0.0f, m_alpha - 0.005f);
					
					foreach(var spriteRenderer in zOrders.Keys)
					{
						m_color.a = m_alpha;
						spriteRenderer.color = m_color;
					}
					
					if (m_alpha == 0.0f)
					{
						m_isAlive = false;
						// Once not alive, the cloud neither fades nor drifts until Reset is
						// called.
						return;
					}
				}
				
				if (windPower > 0.0f)
				{
					var newPos = cachedTransform.position;
					newPos.x += windPower;
					cachedTransform.position = newPos;
				}
			}
		}
	}
}
