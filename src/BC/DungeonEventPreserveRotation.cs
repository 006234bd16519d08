/*
 * MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;

namespace BC
{
	public class DungeonEventPreserveRotation : MonoBehaviour
	{
	}
}
