/*
 * Posts Wwise audio events on this object whenever the game-wide selection name changes. Awake
 * subscribes to "GlobalSelectionChanged" and records the current name from GlobalVars. Each
 * notification first posts the unset events of entries matching the old name, then reads the new
 * name and posts the set events of entries matching it. OnDestroy removes the subscription, and
 * the static current points at the last instance enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BC {

	public class GlobalSelectionChangeWwiseEventManager : MonoBehaviour
	{
		#region Types

		/// <summary>
		/// Maps one selection name to event strings handed as-is to AudioUtil.PostAudioEvents. A
		/// blank name or blank event field is skipped.
		/// </summary>
		[System.Serializable]
		private struct GlobalSelectionChangeWWiseParams
		{
			public string			globalSelectionName;
			public string			wwiseEventsWhenSet;
			public string			wwiseEventsWhenUnset;
		}

		#endregion

		#region Serialized Variables


		[SerializeField]
		private List< GlobalSelectionChangeWWiseParams >			m_globalSelectionNameWwiseEvents		= new List< GlobalSelectionChangeWWiseParams >();
		#endregion

	
		#region Members

		public static GlobalSelectionChangeWwiseEventManager		current						{ get; private set; }


		private string							currentGlobalSelectionName					{ get; set; }

		#endregion


		#region Unity Methods

		private void Awake()
		{
			// snag game global to find out what the original name was
			Singleton< SimpleEventSystem >.Instance.RegisterEventListener("GlobalSelectionChanged", OnGlobalSelectionChangeHandler);
			// Seeds the previous selection so the first change can post the unset events for the
			// selection active at load.
			currentGlobalSelectionName			= Singleton< GlobalVars >.Instance.globalSelectionName;
		}
		
		private void OnEnable()
		{
			// The most recently enabled instance becomes current. It is not cleared on disable or
			// destroy.
			current = this;
		}
		
		private void OnDestroy()
		{
			Singleton< SimpleEventSystem >.Instance.DeregisterEventListener("GlobalSelectionChanged", OnGlobalSelectionChangeHandler);
		}
		#endregion



		#region Event Methods

		private void OnGlobalSelectionChangeHandler(GenericContainer data)
		{
			// kill off any events from before first
			foreach(GlobalSelectionChangeWWiseParams param in m_globalSelectionNameWwiseEvents)
			{
				// Every entry matching the name posts, so duplicate names post more than once.
				if(!MyExtensionMethods.Blank(param.globalSelectionName) && param.globalSelectionName == currentGlobalSelectionName)
				{
					if(!MyExtensionMethods.Blank(param.wwiseEventsWhenUnset))
						AudioUtil.PostAudioEvents(param.wwiseEventsWhenUnset, gameObject);
				}
			}

			// Updating between the two loops makes the first loop see the old name and the second
			// the new one. If the name did not change, a matching entry posts its unset events and
			// then its set events.
			currentGlobalSelectionName			= Singleton< GlobalVars >.Instance.globalSelectionName;

			// check to see if global selection name is in our list of global selection names
			foreach(GlobalSelectionChangeWWiseParams param in m_globalSelectionNameWwiseEvents)
			{
				if(!MyExtensionMethods.Blank(param.globalSelectionName) && param.globalSelectionName == currentGlobalSelectionName)
				{
					if(!MyExtensionMethods.Blank(param.wwiseEventsWhenSet))
						AudioUtil.PostAudioEvents(param.wwiseEventsWhenSet, gameObject);
				}
			}
		}
		#endregion
	}
}
