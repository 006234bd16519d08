/*
 * Singleton that stores the wanted cursor texture, hotspot and visibility, and applies them to
 * Unity's Cursor from OnGUI only after a change. Being hidden means drawing cursorClear in
 * software mode rather than setting Cursor.visible.
 */
using UnityEngine;


namespace BC
{
public class AirshipUICursor : Singleton<AirshipUICursor>
{
	public Texture2D cursorClear;
	private bool m_visible;
	private bool m_isDirty = true;
	private Texture2D m_currentCursorTexture;
	private UnityEngine.CursorLockMode m_lockMode;
	private Vector2 m_cursorHotSpot = Vector2.zero;
	
	public bool visible { get { return m_visible; } 
		set
		{
			m_visible = value;
			m_isDirty = true;
		}
	}
	public bool isDirty { get {return m_isDirty;} }

	public UnityEngine.CursorLockMode lockMode { get { return m_lockMode; } }
	
	public void SetCursor(Texture2D newTexture, Vector2 newHotspot)
	{
		if (m_currentCursorTexture != newTexture || m_cursorHotSpot != newHotspot)
		{
			m_currentCursorTexture = newTexture;
			m_cursorHotSpot = newHotspot;
			m_isDirty = true;
		}
	}
	
	private void UpdateCursor()
	{
		Cursor.lockState = m_lockMode;
		if (visible)
		{
			Cursor.SetCursor(m_currentCursorTexture, m_cursorHotSpot, CursorMode.Auto);
		}
		else
		{
			Cursor.SetCursor(cursorClear, m_cursorHotSpot, CursorMode.ForceSoftware);
		}
	}

	public void OnGUI()
	{
		if (m_isDirty)
		{
			UpdateCursor();
			m_isDirty = false;
		}
	}
	
	public void Deactivate()
	{
		// Applies the cursor at once with visible true instead of waiting for OnGUI; the dirty
		// flag is left as it was.
		m_visible = true;
		UpdateCursor();
	}
}


} // BC
