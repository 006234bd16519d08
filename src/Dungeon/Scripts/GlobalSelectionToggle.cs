/*
 * Shows the objects tied to the current game-wide selection and hides the rest. Every frame it
 * reads the lowercased selection name from GlobalVars and acts only when it differs from the last
 * one seen. It then enables the leaving-selection objects whose name matches the selection just
 * left, disabling the others. Finally it enables the toggle objects matching the new selection and
 * disables the others.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC {
	public class GlobalSelectionToggle : MonoBehaviour
	{
		#region Variables

		[SerializeField]
		private List< SToggleObjects >		m_toggleObjects							= new List< SToggleObjects >();

		[SerializeField]
		private List< SToggleObjects >		m_activateWhenLeavingSelection			= new List< SToggleObjects >();

		/// <summary>
		/// Starts null, so the first updateObjects always counts as a change. In that pass no
		/// leaving entry can match, so all of them are deactivated.
		/// </summary>
		private string						currentSelection						{ get; set; }


		#endregion

	
		#region Unity Methods

		private void Awake()
		{

			foreach(SToggleObjects obj in m_toggleObjects)
			{
			}
		}
		
		private void Start ()
		{
			updateObjects();
			
		}
		
		private void Update ()
		{
			updateObjects();
		}
		#endregion
	




		#region Logic Methds

		private void updateObjects()
		{
			string globalSelection = Singleton< GlobalVars >.Instance.globalSelectionName.ToLower();

			// check if current selection is different from current saved selection
			if(currentSelection != globalSelection)
			{
				foreach(SToggleObjects selection in m_activateWhenLeavingSelection)
				{
					// Compared against the selection being left, since currentSelection is updated
					// only after this loop.
					if((selection.selectionName).ToLower() == currentSelection)
						selection.obj.SetActive(true);
					else
						selection.obj.SetActive(false);
				}

		
				// set current selection
				currentSelection = globalSelection;
				
				// bring out objects under global selection
				foreach(SToggleObjects selection in m_toggleObjects)
				{


					
					// Both sides are lowercased, so names match regardless of case. Objects for
					// any other selection are switched off.
					if((selection.selectionName).ToLower() == currentSelection)
						selection.obj.SetActive(true);
					else
						selection.obj.SetActive(false);
				}
			}
		}
		#endregion


	}
	

}
