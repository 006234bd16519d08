/*
 * Lets other components switch the AirshipRenderMaterialsManager on the same object off and on.
 * The manager is looked up on first use and cached.
 */
using BC;
using UnityEngine;

namespace BC
{
	public class AirshipRenderMaterialsTriggers : MonoBehaviour
	{
		private AirshipRenderMaterialsManager m_manager;
		private AirshipRenderMaterialsManager manager
		{
			get 
			{
				if (m_manager == null) {
					m_manager = GetComponent<AirshipRenderMaterialsManager>();
				}
				return m_manager;
			}
		}
		
		public void DisableMaterialsManager()
		{
			if (manager != null) {
				manager.enabled = false;
			}
		}
		
		public void EnableMaterialsManager()
		{
			if (manager != null) {
				manager.enabled = true;
			}
		}
	}
}
