// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles) as the game modified it: the load operations (assets, levels, manifest, asset listing).
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    /// <summary>A load in progress; can be yielded from a coroutine (it runs until IsDone).</summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }

        /// <summary>Advances the operation; false once it needs no more updates.</summary>
        public abstract bool Update();
        public abstract bool IsDone();
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    /// <summary>Loads one asset from a bundle once the bundle is loaded. A missing bundle or asset gives null and an error.</summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected string m_DownloadingError;
        protected Type m_Type;
        protected bool m_Done;
        protected UnityEngine.Object m_Asset;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
        {
            m_AssetBundleName = bundleName; m_AssetName = assetName; m_Type = type;
        }

        public override T GetAsset<T>() { return m_Done ? m_Asset as T : null; }

        public override bool Update()
        {
            if (m_Done) return false;
            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null)
            {
                m_Asset = bundle.m_AssetBundle.LoadAsset(m_AssetName, m_Type ?? typeof(UnityEngine.Object));
                if (m_Asset == null)
                {
                    m_DownloadingError = string.Format("There is no asset with name \"{0}\" of type {1} in {2}",
                        m_AssetName, m_Type != null ? m_Type.Name : "Object", m_AssetBundleName);
                    Debug.LogWarning("[AssetBundleManager] " + m_DownloadingError);
                }
                m_Done = true;
                return false;
            }
            if (m_DownloadingError != null) { m_Done = true; return false; }
            return true;
        }

        public override bool IsDone() { return m_Done; }
    }

    /// <summary>
    /// Reads the manifest: here the list of bundle folders (AssetBundleManager.AssetBundleNames). Done on the next update.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperation
    {
        private bool m_Done;

        public AssetBundleLoadManifestOperation(string assetBundleName) { this.assetBundleName = assetBundleName; }

        public string assetBundleName { get; private set; }

        public override bool Update()
        {
            if (m_Done) return false;
            AssetBundleManager.ReadManifest();
            m_Done = true;
            return false;
        }

        public override bool IsDone() { return m_Done; }

        /// <summary>There is no manifest asset here (the manifest is the folder list): always null.</summary>
        public override T GetAsset<T>() { return null; }
    }

    /// <summary>
    /// Loads a scene once its bundle is loaded, through SceneManager.LoadSceneAsync (operation is that AsyncOperation).
    /// Scenes are engine content: a scene bundle with no folder still loads its (blank) scene.
    /// </summary>
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        protected string m_AssetBundleName;
        protected string m_LevelName;
        protected bool m_IsAdditive;
        protected bool m_NeedsBundle;
        protected string m_DownloadingError;
        protected AsyncOperation m_Request;

        internal AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive, bool needsBundle)
        {
            m_AssetBundleName = assetbundleName; m_LevelName = levelName; m_IsAdditive = isAdditive; m_NeedsBundle = needsBundle;
        }

        public AsyncOperation operation { get { return m_Request; } }

        public override bool Update()
        {
            if (m_Request != null) return false;
            if (m_NeedsBundle)
            {
                LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
                if (bundle == null) return m_DownloadingError == null;
            }
            m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            return false;
        }

        public override bool IsDone()
        {
            if (m_Request == null && m_DownloadingError != null) return true;
            return m_Request != null && m_Request.isDone;
        }
    }

    /// <summary>Game addition: lists the asset names of a bundle once it is loaded (empty, with an error, if it is missing).</summary>
    public class AssetBundleEnumerateAssetsOperation : AssetBundleLoadOperation
    {
        protected string m_AssetBundleName;
        protected string m_DownloadingError;
        private bool m_Done;

        public AssetBundleEnumerateAssetsOperation(string assetBundleName)
        {
            m_AssetBundleName = assetBundleName;
            assetNames = new string[0];
        }

        public string[] assetNames { get; private set; }

        public override bool Update()
        {
            if (m_Done) return false;
            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null) { assetNames = AssetBundleManager.ListAssetNames(m_AssetBundleName); m_Done = true; return false; }
            if (m_DownloadingError != null) { m_Done = true; return false; }
            return true;
        }

        public override bool IsDone() { return m_Done; }
    }
}
