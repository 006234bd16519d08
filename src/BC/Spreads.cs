/*
 * Describes one manual page: its object, its title localization id, its special flag, and the
 * scrollbars and indicator that GameManual fills in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BC
{
[Serializable]
internal class Spreads
{
	public GameObject page;

	public string titleId;

	public bool specialPage;

	[HideInInspector]
	public List<Scrollbar> scrollbars;

	[HideInInspector]
	public GameManualPageIndicator indicator;
}
}
