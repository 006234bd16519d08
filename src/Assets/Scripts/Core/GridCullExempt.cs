/*
 * A component with no fields or logic, so only its presence on a GameObject can matter.
 */
using UnityEngine;

namespace BC
{
	public class GridCullExempt : MonoBehaviour
	{
		public GridCullExempt()
		{
		}

	}
}
