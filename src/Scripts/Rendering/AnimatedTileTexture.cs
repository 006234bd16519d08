/*
 * Plays a sprite sheet of m_rows by m_columns cells. It scales the main texture of each renderer
 * material to one cell and, at m_framesPerSecond, steps its offset to the next cell, wrapping to
 * frame 0 after the last.
 */
using UnityEngine;
using BC;

namespace BC
{
	public class AnimatedTileTexture : MonoBehaviour 
	{
		[SerializeField] private Renderer m_renderer;
		[SerializeField] private Material[] m_materials;	
		[SerializeField] private int m_rows = 1;
		[SerializeField] private int m_columns = 1;
		[SerializeField] private int m_framesPerSecond = 1;
	
		private int currentFrameIndex {get; set;}
		private float timerSeconds {get; set;}
	
		// Use this for initialization
		void Start () 
		{
			if (m_renderer == null) {
				m_renderer = gameObject.GetComponent<Renderer>();
			}
			
			currentFrameIndex = 0;
			// The first frame change happens after one full interval, for example 0.25 seconds at
			// 4 fps.
			timerSeconds = (1.0f / m_framesPerSecond);
		
			Vector2 scale = new Vector2((1.0f/m_columns),(1.0f/m_rows));
			if (m_renderer != null && m_renderer.material != null) { 
				m_materials = m_renderer.materials;
				foreach (Material mat in m_materials)
				{
					mat.SetTextureScale("_MainTex", scale);
				}
				m_renderer.materials = m_materials;
			}
		}
	
		// Update is called once per frame
		void Update () 
		{		
			if (m_renderer == null || m_renderer.material == null) {
				return;
			}
			timerSeconds -= Time.deltaTime;
			if (timerSeconds <= 0) {
				timerSeconds = (1.0f / m_framesPerSecond);
				currentFrameIndex++;
				if (currentFrameIndex >= (m_rows*m_columns))
				{
					currentFrameIndex = 0;
				}
				
				// Column is the fractional part of index divided by columns, and row is the
				// integer quotient divided by rows. Frame 5 with 4 columns and 2 rows gives (0.25,
				// 0.5).
				Vector2 offset = new Vector2((currentFrameIndex/(float)m_columns) - (currentFrameIndex/m_columns), (currentFrameIndex/m_columns)/(float)m_rows);
	
				foreach (Material mat in m_materials)
				{
					mat.SetTextureOffset("_MainTex", offset);
				}
				m_renderer.materials = m_materials;			
			}
		}
	}
}
