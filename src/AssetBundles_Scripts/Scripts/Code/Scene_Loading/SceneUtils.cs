/*
 * Describes a scene to load by name, optionally from an asset bundle, and loads it in a coroutine
 * that callers start or yield from their own coroutines. LoadScene first swaps in patched scene
 * and bundle names when the application reports a patch, then waits while the application is
 * unloading unused assets. Without a bundle it loads through SceneManager; with one it asks
 * AssetBundleManager for a level load, waits for the underlying AsyncOperation to exist, then
 * waits on it. Afterwards it records the loaded Scene and its first root object, and for bundle
 * loads registers that root with AssetBundleInfo.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using BC;
using AssetBundles;

namespace BC
{
    [Serializable]
    public class SceneLoadInfo
    {

        /// <summary>
        /// Serialized so the names can be set in the Unity inspector; LoadScene may overwrite both
        /// with patched values.
        /// </summary>
        [SerializeField] private string m_sceneName;
        [SerializeField] private string m_assetBundleName; 

        public SceneLoadInfo()
        {
        }

        public SceneLoadInfo(string _sceneName, string _assetBundleName)
        {
            this.m_sceneName = _sceneName;
            this.m_assetBundleName = _assetBundleName;
        }

        public GameObject rootObject { get; private set; }
        public AsyncOperation asyncOperation { get; private set; }
        private AssetBundleLoadOperation loadOp { get; set; }
        public Scene scene { get; private set; }

        public string sceneName
        {
            get { return this.m_sceneName; }
        }
        public string assetBundleName
        {
            get { return this.m_assetBundleName; }
            set { this.m_assetBundleName = value; }
        }

        public bool hasInfo
        {
            get { return !this.sceneName.Blank(); }
        }
        public bool usesAssetBundle
        {
            get { return !this.assetBundleName.Blank(); }
        }

        /// <summary>
        /// True once the AsyncOperation exists (and, for bundle loads, the bundle operation too);
        /// it stays true after the scene finishes, since neither property is cleared.
        /// </summary>
        public bool isLoading
        {
            get
            {
                if (this.assetBundleName.Blank())
                {
                    return this.asyncOperation != null;
                }
                else
                {
                    return this.loadOp != null && this.asyncOperation != null;
                }
            }
        }

        /// <summary>
        /// Shared by all instances: set just before a load starts and cleared when LoadScene
        /// reaches its end.
        /// </summary>
        static public bool loadInProgress { get; private set; }

        public IEnumerator LoadScene(LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            if (this.sceneName.Blank())
            {
                yield break;
            }

            //if the scene we're loading has a patched version, we'll load it instead
            if (BattleChasersApplication.Instance.IsScenePatched(sceneName))
            {
                // The out arguments write straight into the fields, so the patched names persist
                // for later reads of sceneName and assetBundleName.
                BattleChasersApplication.Instance.GetPatchedSceneAndAssetBundle(m_sceneName, m_assetBundleName, out this.m_sceneName, out this.m_assetBundleName);
            }

            while (BattleChasersApplication.isUnloadingUnusedAssets)
            {
                //wait for assets to finish unloading
                yield return null;
            }

            loadInProgress = true;
            if (this.assetBundleName.Blank())
            {
                Debug.LogErrorFormat("SceneLoadInfo: loading scene '{0}' without an assetbundle", this.sceneName);

                this.asyncOperation = SceneManager.LoadSceneAsync(this.sceneName, loadMode);
                yield return this.asyncOperation;

                this.scene = SceneManager.GetSceneByName(this.sceneName);
                // Requires the loaded scene to have at least one root GameObject; the first one
                // becomes rootObject.
                this.rootObject = scene.GetRootGameObjects()[0];
            }
            else
            {
                this.loadOp = AssetBundleManager.LoadLevelAsync(this.assetBundleName, this.sceneName, loadMode == LoadSceneMode.Additive);
                AssetBundleLoadLevelOperation loadLvlOp = this.loadOp as AssetBundleLoadLevelOperation;
                // The level operation's AsyncOperation is null until the level load has begun, so
                // this polls once per frame until it exists or the operation reports done.
                while(loadLvlOp.operation == null && !loadLvlOp.IsDone())
                {
                    yield return null; //wait for async operation to be created
                }

                this.asyncOperation = loadLvlOp.operation;
                yield return this.asyncOperation; //wait for it
                
                this.scene = SceneManager.GetSceneByName(this.sceneName);
                this.rootObject = scene.GetRootGameObjects()[0];
                Singleton<AssetBundleInfo>.Instance.AddSceneLoaded(this.assetBundleName, this.rootObject);
            }
            loadInProgress = false;
        }
    }
}
