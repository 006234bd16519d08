/*
 * Empty ChoiceOptionUI subtype; NPCChoicesUI casts each added option to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;
using TMPro;
using UnityEngine.SceneManagement;

namespace BC
{
  public class NPCChoiceUI : ChoiceOptionUI
  {
  }
}
