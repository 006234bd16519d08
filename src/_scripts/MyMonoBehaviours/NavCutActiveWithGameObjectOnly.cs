/*
 * Keeps the NavmeshCut components on this object and its children enabled only while this object
 * is enabled, and then only if the global pathfinding flag is set.
 */
using UnityEngine;
using System.Linq;               // using LINQ functionality
using Pathfinding;

namespace BC
{
	public class NavCutActiveWithGameObjectOnly : MonoBehaviour 
	{
		#region Monobehaviour
		void Start () 
		{
			// store the nav mesh cuts of this object and its children
			navCuts = gameObject.GetComponentsInChildren<NavmeshCut>( true );
			if( navCuts != null )
			{
				foreach( NavmeshCut cut in navCuts )
				{
					cut.enabled = Singleton<GlobalVars>.Instance.enablePathfinding;
				}
			}
		}

		void OnEnable()
		{
			if( navCuts != null )
			{
				foreach( NavmeshCut cut in navCuts )
				{
					cut.enabled = Singleton<GlobalVars>.Instance.enablePathfinding;
				}
			}
		}

		void OnDisable()
		{
			if( navCuts != null )
			{
				foreach( NavmeshCut cut in navCuts )
				{
					cut.enabled = false;
				}
			}
		}
		#endregion

		private NavmeshCut[] navCuts { get; set; }
	}


}
