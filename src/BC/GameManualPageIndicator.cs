/*
 * Holds the two views toggled to mark a manual page as current or not.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
public class GameManualPageIndicator : MonoBehaviour
{
	public GameObject ActivePageView;

	public GameObject InactivePageView;
}
}
