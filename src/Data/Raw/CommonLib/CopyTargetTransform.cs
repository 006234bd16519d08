/*
 * Copies the target transform's world position and/or rotation onto the source transform, in
 * either Update or FixedUpdate as chosen by m_updateType.
 */
using System;
using UnityEngine;

namespace BC
{
	public class CopyTargetTransform : MonoBehaviour
	{
		[Serializable]
		public enum EUpdateType
		{
			Regular,
			Fixed
		}

		[SerializeField]
		private Transform m_sourceTransform;

		[SerializeField]
		private Transform m_targetTransform;

		[SerializeField]
		private CopyTargetTransform.EUpdateType m_updateType;

		[SerializeField]
		private bool m_copyPosition = true;

		[SerializeField]
		private bool m_copyRotation = true;

		private void Update()
		{
			if (this.m_updateType == CopyTargetTransform.EUpdateType.Regular)
			{
				this.copyTargetTransform();
			}
		}

		private void FixedUpdate()
		{
			if (this.m_updateType == CopyTargetTransform.EUpdateType.Fixed)
			{
				this.copyTargetTransform();
			}
		}

		/// <summary>
		/// Does nothing unless both transforms are assigned. Note that the source transform is the
		/// one being overwritten.
		/// </summary>
		private void copyTargetTransform()
		{
			if (this.m_targetTransform != null && this.m_sourceTransform != null)
			{
				if (this.m_copyPosition)
				{
					this.m_sourceTransform.position = this.m_targetTransform.position;
				}
				if (this.m_copyRotation)
				{
					this.m_sourceTransform.rotation = this.m_targetTransform.rotation;
				}
			}
		}
	}
}
