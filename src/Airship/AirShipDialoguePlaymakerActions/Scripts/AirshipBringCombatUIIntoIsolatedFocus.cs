/*
 * Maps each selected combat UI enum value to its GameObject in CombatUI or AbilitiesUI. It
 * collects the distinct, non-null objects and hands them to VisualFocusManager to be highlighted
 * over a darkened screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Darken screen and highlight individual UI element from combat.")]
	public class BringCombatUIIntoIsolatedFocus : FsmStateAction
	{
		public enum CombatUIElement
		{
			BurstMeter,
			Heroes,
			Enemies,
			CategoryButtons,
			InitiativeBar
		}
		/// <summary>
		/// The default is an empty array, in which case an empty list is passed to the focus
		/// manager.
		/// </summary>
		public CombatUIElement[] bringIntoFocus = new CombatUIElement[0];
		
		public override void Reset()
		{
			base.Reset();
			bringIntoFocus = new CombatUIElement[0];
		}
		
		public override void OnEnter()
		{
			List<GameObject> combatUIElementObjects = new List<GameObject>();
			foreach( CombatUIElement element in bringIntoFocus)
			{
				GameObject combatObjectToAdd = null;
				switch (element)
				{
					case CombatUIElement.BurstMeter:
						combatObjectToAdd = UIBehaviourSingleton<CombatUI>.Instance.heroLimitAnimator.gameObject;
						break;
					case CombatUIElement.CategoryButtons:
						combatObjectToAdd = UIBehaviourSingleton<AbilitiesUI>.Instance.categoriesGroup.gameObject;
						break;
					case CombatUIElement.Enemies:
						combatObjectToAdd = UIBehaviourSingleton<CombatUI>.Instance.enemies;
						break;
					case CombatUIElement.Heroes:
						combatObjectToAdd = UIBehaviourSingleton<CombatUI>.Instance.heroes;
						break;
					case CombatUIElement.InitiativeBar:
						combatObjectToAdd = UIBehaviourSingleton<CombatUI>.Instance.initiativeBar;
						break;
		        default:
		            break;
		        }
				// Null objects are skipped and duplicates dropped, so selecting [Heroes, Heroes]
				// focuses a single object.
				if( combatObjectToAdd != null && !combatUIElementObjects.Contains(combatObjectToAdd) )
				{
					combatUIElementObjects.Add(combatObjectToAdd);
				}
			}
			UIBehaviourSingleton<VisualFocusManager>.Instance.BringItemsIntoFocus(combatUIElementObjects);
			Finish();
		}
	}
}
