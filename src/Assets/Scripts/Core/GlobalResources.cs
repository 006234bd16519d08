/*
 * Loads shared assets from asset bundles in the background and hands out instantiated copies of
 * them. GlobalResources owns a persistent helper GameObject whose behaviour runs the load
 * coroutines and stores each finished asset by name. The behaviour also counts started loads
 * against finished ones so that isLoading can report pending work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
	class GlobalResourceBehaviour : MonoBehaviour
	{
		GenericContainer m_assets = new GenericContainer();

		int m_numLoaded = 0;
		int m_numLoading = 0;

		public bool isLoading
		{
			// True while any started load hasn't stored its asset yet; e.g. two LoadAsset calls
			// make loading 2, and after one finishes loaded is 1, so this stays true.
			get { return m_numLoaded != m_numLoading; }
		}

		public T GetAsset<T>( string assetName )
		{
			T asset;
			m_assets.Get(assetName, out asset);
			return asset;
		}

		public void LoadAsset<T>( string assetName, string bundleName ) where T : UnityEngine.Object
		{
			// Counted before the coroutine starts, so isLoading turns true at once.
			m_numLoading++;
			StartCoroutine(loadAsset<T>(assetName,bundleName));
		}

		IEnumerator loadAsset<T>( string assetName, string bundleName ) where T : UnityEngine.Object
		{
            var request = AssetBundles.AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(T));
            
            while ( !request.IsDone() )
            {
                yield return null;
            }

			m_assets.Set(assetName, request.GetAsset<T>());
			m_numLoaded++;
		}
	}

	public class GlobalResources : Singleton<GlobalResources>
	{
		GameObject resourceObj {get;set;}
		GlobalResourceBehaviour resourceBehaviour {get;set;}

		public Material deathShaderMaterial {get;private set;}

		public bool isLoading
		{
			get { return resourceBehaviour != null && resourceBehaviour.isLoading; }
		}

		public GlobalResources()
		{
			if ( resourceObj == null )
			{
				resourceObj = new GameObject("GlobalResourcesHelper");
			}
			// Keeps the helper alive across scene loads, so its coroutines and stored assets
			// survive.
			GameObject.DontDestroyOnLoad(resourceObj);
			if ( resourceBehaviour == null )
			{
				resourceBehaviour = resourceObj.AddComponent<GlobalResourceBehaviour>();
			}
			GameObject.DontDestroyOnLoad(resourceBehaviour);
		}

		public T GetAsset<T>( string assetName ) where T : UnityEngine.Object
		{
			// Returns a new Instantiate copy on each call, so changes to the result don't touch
			// the stored asset.
			return GameObject.Instantiate(resourceBehaviour.GetAsset<T>(assetName));
		}

		public void Load()
		{
			resourceBehaviour.LoadAsset<Material>("fx_dissolve_test","particlefx");
		}

	}

}
