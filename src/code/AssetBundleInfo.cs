using UnityEngine;
using System.Collections.Generic;
using AssetBundles;

/// <summary>
/// Keeps track of information about a st of related Asset Bundles. These may or may not have
/// been pre-loaded.
/// </summary>
public class AssetBundleInfo : Singleton<AssetBundleInfo>
{
	#region Data

	// How many times has a given asset been loaded
	private Dictionary<string, int> m_loadCounts = new Dictionary<string, int>();

	// Lists of loaded scene objects. They call us when they're destroyed
	private Dictionary<string, List<GameObject>> m_sceneLoads = new Dictionary< string, List<GameObject> >();

	#endregion

	#region Methods

	public void AddSceneLoaded( string assetBundleName, GameObject sceneRootObj )
	{
		if (!m_sceneLoads.ContainsKey(assetBundleName))
		{
			m_sceneLoads.Add( assetBundleName, new List<GameObject>() );
		}
		m_sceneLoads[assetBundleName].Add( sceneRootObj );
	}

	public void AssetBundleAssetUnload( string assetBundleName )
	{
		AssetBundleManager.UnloadAssetBundle( assetBundleName );
	}

	// Tells asset info to never unload this asset bundle
	public void NeverUnload( string assetBundleName )
	{
		// int.MaxValue keeps the count above zero, so ShouldUnload returns false for this bundle.
		m_loadCounts[assetBundleName] = int.MaxValue; 
	}

	public bool ShouldUnload( string assetBundleName )
	{
		// Names containing "ui_" or "icons" are always kept. A bundle with no recorded count may
		// be unloaded.
		if (assetBundleName.Contains("ui_"))
			return false;

		if (assetBundleName.Contains("icons"))
			return false;

		if ( m_loadCounts.ContainsKey(assetBundleName) )
		{
			return (m_loadCounts[assetBundleName] <= 0);
		}

		return true;
	}

	public void Update()
	{
		foreach( var sceneLoadEntry in m_sceneLoads )
		{
			string id = sceneLoadEntry.Key;
			List<GameObject> objList = sceneLoadEntry.Value;

			if (objList != null)
			{
				for ( int i = 0; i < objList.Count; ++i )
				{
					// A destroyed root compares equal to null. Its bundle is unloaded once for
					// each destroyed root.
					if (objList[i] == null)
					{
						AssetBundleAssetUnload( id );

						// Swap-remove does not keep order. The element moved into slot i is
						// checked on a later Update, because i then advances.
						int lastIndex = objList.Count - 1;
						objList[ i ] = objList[ lastIndex ];
						objList.RemoveAt( lastIndex );
					}
				}
			}

		}
	}

	#endregion
}
