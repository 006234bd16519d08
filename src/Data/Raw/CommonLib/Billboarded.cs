/*
 * Sets this object's rotation to the main camera's rotation each frame, and does nothing while
 * there is no main camera.
 */
using UnityEngine;

namespace BC
{
	public class Billboarded : MonoBehaviour
	{
		private Transform m_transform;

		public Transform cachedTransform
		{
			get
			{
				if (this.m_transform == null)
				{
					this.m_transform = base.transform;
				}
				return this.m_transform;
			}
		}

		private void Update()
		{
			if (Camera.main != null)
			{
				this.cachedTransform.transform.rotation = Camera.main.transform.rotation;
			}
		}
	}
}
