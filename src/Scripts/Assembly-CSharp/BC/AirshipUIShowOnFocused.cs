/*
 * Activates a target object only while the UI manager's current focus is one of a listed set of
 * components, and deactivates it otherwise. A focus-change event from any listed component
 * triggers the check, and the target defaults to this object when unset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;
using Rewired;

namespace BC
{
	public class AirshipUIShowOnFocused: UIBehaviour
	{
		[SerializeField]
		GameObject targetGameObject;
		[SerializeField]
		List<AirshipUIComponent> onAnyOfTheseFocused = new List<AirshipUIComponent>();


		bool isDirty { get; set; }

        protected override void Awake() 
        {
            base.Awake();
			if (targetGameObject == null)
			{
				targetGameObject = gameObject;
			}

			foreach (var focusable in onAnyOfTheseFocused)
			{
				focusable.onFocusUpdate.AddListener(FocusChanged);
			}
            isDirty = true;
        }

        protected override void OnDestroy() 
        {
            base.OnDestroy();
			foreach (var focusable in onAnyOfTheseFocused)
			{
				// Listeners are removed only from components that are not already destroyed.
				if (!focusable.IsDestroyed())
				{
					focusable.onFocusUpdate.RemoveListener(FocusChanged);
				}
			}
        }

		private void FocusChanged() 
		{
			bool visible = false;
			var currentFocus = Singleton<AirshipUIManager>.Instance.GetCurrentFocus();
			if (currentFocus != null)
			{
				foreach (var focusable in onAnyOfTheseFocused)
				{
					// Casting to object compares references directly, bypassing Unity's overloaded
					// == on its objects.
					if ((object)focusable == (object)currentFocus)
					{
						visible = true;
						break;
					}
				}
			}

			// With no current focus the target is hidden.
			targetGameObject.SetActive(visible);
		}
	}
}
