/*
 * Tracks loadable Unity assets as reference-counted handles, keyed by type and lowercased path,
 * and loads or unloads them in batches driven from a per-frame update. Callers get a handle
 * through Load<T>, AddRef it, then call RequestLoads, which queues every handle that is referenced
 * but neither loaded nor loading, sorted by bundle and path. DoUpdate, called each frame, polls
 * in-flight loads in order and, once none remain, starts the next batch of up to
 * MAX_LOADS_PER_FRAME loads from a single bundle; when the count loaded reaches the count
 * requested, handles with no references are unloaded. A path of the form "bundle|asset" loads from
 * an asset bundle and a plain path loads from Resources. FullyLoadAssetBundleAsync separately
 * loads a whole bundle and registers a preloaded handle for each asset in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BC
{
    public abstract class ResourceRefBase
    {
        /// <summary>
        /// Splits at the first '|': "chars|hero/body" gives bundle "chars" and path "hero/body";
        /// without '|' the bundle is empty and the whole string is the Resources path.
        /// </summary>
        public ResourceRefBase(string path)
        {
            if (path.Contains("|"))
            {
                int l = path.IndexOf("|");
                this.assetBundle = path.Substring(0, l);
                this.assetPath = path.Substring(l + 1);
            }
            else
            {
                this.assetBundle = string.Empty;
                this.assetPath = path;
            }
        }

        public string assetBundle { get; private set; }
        public string assetPath { get; private set; }

        /// <summary>
        /// Rebuilds the "bundle|path" form for messages, or gives just the path when there is no
        /// bundle.
        /// </summary>
        public string debugName
        {
            get
            {
                return this.assetBundle.Blank() ? this.assetPath : this.assetBundle + "|" + this.assetPath;
            }
        }

        /// <summary>
        /// At most one of these is set while a load is in flight; isLoading checks both, and
        /// CheckLoadComplete clears whichever finishes.
        /// </summary>
        protected ResourceRequest resourceRequest { get; set; }
        protected AssetBundleLoadAssetOperation loadOperation { get; set; }

        /// <summary>
        /// Filled by LoadIfWanted and by CheckLoadComplete or CompleteRequest, for load-time
        /// reporting.
        /// </summary>
        public double startLoadTime { get; private set; }
        public double endLoadTime { get; private set; }

        public int startFrame { get; private set; }
        public int endFrame { get; private set; }

        protected UnityEngine.Object assetObject { get; set; }
        public abstract bool isLoaded { get; }
        public abstract bool isLoading { get; }
        public abstract bool isWanted { get; }
        /// <summary>
        /// Loads are requested only while this is above zero, and UnloadIfUnwanted drops the asset
        /// only at zero.
        /// </summary>
        public int refCount { get; protected set; }
        public abstract Type type { get; }
        public bool isBlank
        {
            get { return this.assetPath.Blank(); }
        }

        public void AddRef()
        {
            this.refCount++;
        }

        public void Release()
        {
            // Clamped so extra Release calls leave the count at zero rather than negative.
            this.refCount = Mathf.Max(0, this.refCount - 1);
        }

        //sync load only the asset only, no dependencies
        public bool LoadSync()
        {
            // The Resources branch returns true even when Resources.Load finds nothing; callers
            // must check the asset itself.
            if(this.assetBundle.Blank())
            {
                this.assetObject = Resources.Load(this.assetPath, this.type);
            }
            else
            {
                // In editor simulation the manager loads the asset directly, and the result
                // reports whether it was found.
                if(AssetBundleManager.SimulateAssetBundleInEditor)
                {
                    this.assetObject = AssetBundleManager.LoadAssetSync(this.assetBundle, this.assetPath, this.type);
                    return this.assetObject != null;
                }
                string error;
                LoadedAssetBundle abundle = AssetBundleManager.GetLoadedAssetBundle(this.assetBundle, out error);
                if (abundle == null)
                {
                    // Starts loading the bundle so a later attempt can succeed, and reports
                    // failure now with no asset set.
                    AssetBundleManager.LoadAssetBundle(this.assetBundle, false);
                    return false;
                }
                this.assetObject = abundle.m_AssetBundle.LoadAsset(this.assetPath, this.type);
            }

            return true;
        }

        /// <summary>
        /// Starts an async load only when isWanted holds and reports whether it did; DoUpdate
        /// relies on the false result to drop the ref from its count.
        /// </summary>
        public bool LoadIfWanted()
        {
            if (this.isWanted)
            {
                if(ResourceSystem.LOG_LOADS_UNLOADS)
                Debug.LogFormat("LOAD {0} '{1}'", this.type.Name, this.assetPath);
                this.startLoadTime = SimpleTimer.GetTimestampSeconds();
                this.startFrame = Time.frameCount;
                if (this.assetBundle.Blank())
                {
                    // A null request is treated as a hard failure, unlike a request that finishes
                    // with no asset.
                    this.resourceRequest = Resources.LoadAsync(this.assetPath, this.type);
                    if(this.resourceRequest == null)
                    {
                        throw new System.Exception(String.Format("Failed to load {0} asset at '{1}'",this.type.Name, this.assetPath));
                    }
                }
                else
                {
                    this.loadOperation = AssetBundleManager.LoadAssetAsync(this.assetBundle, this.assetPath, this.type);
                    if (this.loadOperation == null)
                    {
                        throw new System.Exception(String.Format("Failed to load {0} asset from assetbundle {1} with name {2}", this.type.Name, this.assetBundle, this.assetPath));
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Polls the pending request; when it finishes, the asset is taken from it and the request
        /// cleared, which also makes isLoading false.
        /// </summary>
        public bool CheckLoadComplete()
        {
            bool isdone = false;
            if (this.resourceRequest != null)
            {
                if(this.resourceRequest.isDone)
                {
                    this.assetObject = this.resourceRequest.asset;
                    this.resourceRequest = null;
                    isdone = true;
                }
            }
            else if(this.loadOperation != null)
            {
                if(this.loadOperation.IsDone())
                {
                    this.assetObject = this.loadOperation.GetAsset<UnityEngine.Object>();
                    this.loadOperation = null;
                    isdone = true;
                }
            }
            else
            {
                // With no request at all there is nothing to wait for, so the ref counts as
                // complete.
                isdone = true;
            }

            if(isdone)
            {
                this.endLoadTime = SimpleTimer.GetTimestampSeconds();
                this.endFrame = Time.frameCount;
            }

            return isdone;
        }

        //finish the load now: take the result of a request in flight, or load the asset synchronously
        public void CompleteRequest()
        {
            // isLoaded means assetObject is non-null, so an already loaded ref keeps its asset and
            // its timings.
            if (this.isLoaded)
            {
                return;
            }

            if (this.resourceRequest != null)
            {
                // Reading asset from a ResourceRequest that has not finished makes Unity finish
                // the load synchronously.
                this.assetObject = this.resourceRequest.asset;
                this.resourceRequest = null;
            }
            else if (this.loadOperation != null && this.loadOperation.IsDone())
            {
                this.assetObject = this.loadOperation.GetAsset<UnityEngine.Object>();
                this.loadOperation = null;
            }

            // Reached when nothing was in flight, when the bundle operation was still running, or
            // when the finished load gave no asset; a running bundle operation is dropped in
            // favour of a synchronous load.
            if (this.assetObject == null)
            {
                this.loadOperation = null;
                // the bundle is not loaded yet: load it and the asset now
                if (!this.LoadSync())
                    this.assetObject = AssetBundleManager.LoadAssetSync(this.assetBundle, this.assetPath, this.type);
            }

            this.endLoadTime = SimpleTimer.GetTimestampSeconds();
            this.endFrame = Time.frameCount;
        }

        /// <summary>
        /// Only an unreferenced ref with a live asset is unloaded; it returns true then, so callers
        /// can tell something was freed.
        /// </summary>
        public bool UnloadIfUnwanted()
        {
            if (this.refCount == 0 && this.assetObject != null)
            {
                if (ResourceSystem.LOG_LOADS_UNLOADS)
                    Debug.LogFormat("UNLOAD {0} '{1}'", this.type.Name, this.assetPath);
                // GameObjects go through AssetBundleInfo by bundle name, since
                // Resources.UnloadAsset accepts only assets that are not GameObjects.
                GameObject go = this.assetObject as GameObject;
                if(go != null)
                {
                    Singleton<AssetBundleInfo>.Instance.AssetBundleAssetUnload(this.assetBundle);
                }
                else
                {
                    Resources.UnloadAsset(this.assetObject);
                }
                this.assetObject = null;
                return true;
            }

            return false;
        }

    }

    public class ResourceRef<T> : ResourceRefBase
        where T : UnityEngine.Object
    {
        public ResourceRef(string path)
            : base(path)
        {
        }

        /// <summary>
        /// A ref built around an existing asset starts with one reference, so it counts as loaded
        /// and is not unloaded until released.
        /// </summary>
        public ResourceRef(string path, T _asset)
            : base(path)
        {
            this.assetObject = _asset;
            this.refCount = 1;
        }

        public override System.Type type
        {
            get { return typeof(T); }
        }

        public override bool isLoaded
        {
            get
            {
                return this.assetObject != null;
            }
        }
        public override bool isLoading
        {
            get { return this.resourceRequest != null || this.loadOperation != null; }
        }
        public override bool isWanted
        {
            get
            {
                // A ref is wanted only when referenced and neither loaded nor loading, which stops
                // RequestLoads from queuing it twice.
                return this.refCount > 0 && !this.isLoaded && !this.isLoading;
            }
        }

        /// <summary>
        /// A null ref converts to null; otherwise it goes through asset, which throws when the ref
        /// is unreferenced or not loaded.
        /// </summary>
        static public implicit operator T(BC.ResourceRef<T> obj)
        {
            return obj != null ? obj.asset : null;
        }

        public T asset
        {
            get
            {
                if (this.refCount == 0)
                {
                    throw new System.Exception(String.Format("Can't reference ResourceRef<{0}> with path '{1}': refCount is 0", typeof(T).Name, this.debugName));
                }

                if(this.assetObject == null)
                {
                    throw new System.Exception(String.Format("Can't reference ResourceRef<{0}> with path '{1}': not loaded or found", typeof(T).Name, this.debugName));
                }

                // as T yields null when the stored object is of another type.
                return this.assetObject as T;
            }
        }

    }


    public class ResourceSystem : Singleton<ResourceSystem>
    {
        /// <summary>
        /// Turns on the LOAD and UNLOAD log lines written by the refs.
        /// </summary>
        public static bool LOG_LOADS_UNLOADS;

        /// <summary>
        /// A bundle whose loading starts on construction; UpdateAssetBundleLoads moves it from
        /// waiting for the bundle, to loading all its assets, to isDone.
        /// </summary>
        public class AssetBundleLoadRequest
        {
            public AssetBundleLoadRequest(string assetBundle)
            {
                this.assetBundleName = assetBundle;
                this.loadTimer = new SimpleTimer();
                AssetBundles.AssetBundleManager.LoadAssetBundle(this.assetBundleName, false);  //load the bundle with all the dependencies

            }

            /// <summary>
            /// Timed from construction, so it covers the bundle and dependency load that the
            /// constructor starts.
            /// </summary>
            public SimpleTimer loadTimer { get; set; }
            public string assetBundleName { get; private set; }
            public bool isDone { get; set; }
            public AssetBundleRequest loadAllAssetsRequest { get; set; }

        }

        public ResourceSystem()
        {
            this.resources = new Dictionary<Type, Dictionary<string, ResourceRefBase>>();
            this.assetBundleLoads = new Queue<AssetBundleLoadRequest>();
            this.pendingLoads = new Queue<ResourceRefBase>();
            this.loadingResources = new Queue<ResourceRefBase>();
        }

        private Queue<AssetBundleLoadRequest> assetBundleLoads { get; set; }

        /// <summary>
        /// Maps a normalized path to a replacement path; null until SetPatches is called, and Load
        /// skips it while null.
        /// </summary>
        private Dictionary<string,string> resourcePatches { get; set; }

        /// <summary>
        /// Outer key is the asset type, inner key the lowercased path; a given type and path map to
        /// one shared ref.
        /// </summary>
        private Dictionary<Type, Dictionary<string, ResourceRefBase>> resources { get; set; }

        /// <summary>
        /// Refs waiting for DoUpdate to start them, in the order RequestLoads sorted them.
        /// </summary>
        private Queue<ResourceRefBase> pendingLoads { get; set; }

        /// <summary>
        /// Refs whose loads are in flight; DoUpdate completes them strictly in queue order.
        /// </summary>
        private Queue<ResourceRefBase> loadingResources { get; set; }

        /// <summary>
        /// resourceCountToLoad drops when a queued ref is skipped, and resourceCountLoaded rises
        /// per completed load; both drive percentComplete and isLoading.
        /// </summary>
        private int resourceCountToLoad { get; set; }
        private int resourceCountLoaded { get; set; }
        public float percentComplete
        {
            get
            {
                if (this.resourceCountToLoad <= 0) return 100.0f;
                // Example: 3 loaded of 12 gives 3 * 100 / 12 = 25; with nothing to load it reports
                // 100.
                return (this.resourceCountLoaded * 100f) / this.resourceCountToLoad;
            }
        }

        public bool isLoading
        {
            get
            {
                return this.resourceCountToLoad - this.resourceCountLoaded > 0;
            }
        }

        /// <summary>
        /// Bundle of the batch DoUpdate started most recently; empty when idle or when that batch
        /// loads from Resources.
        /// </summary>
        public string loadingFromAssetBundle { get; private set; }

        public string loadingAsset
        {
            get
            {
                if(this.loadingResources.Count > 0)
                {
                    return this.loadingResources.First().assetPath;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The request is queued behind any earlier ones and is advanced only once it reaches the
        /// head.
        /// </summary>
        public AssetBundleLoadRequest FullyLoadAssetBundleAsync(string assetBundleName)
        {
            var req = new AssetBundleLoadRequest(assetBundleName);
            this.assetBundleLoads.Enqueue(req);
            return req;
        }

        /// <summary>
        /// Each call advances only the head request by one step, so bundles are fully loaded one
        /// after another.
        /// </summary>
        private void UpdateAssetBundleLoads()
        {
            if(this.assetBundleLoads.Count == 0)
            {
                return;
            }
            AssetBundleLoadRequest req = this.assetBundleLoads.Peek();
            if (req.isDone)
            {
                assetBundleLoads.Dequeue();
                return;
            }

            if(req.loadAllAssetsRequest == null)
            {
                string error;
                LoadedAssetBundle abundle = AssetBundleManager.GetLoadedAssetBundle(req.assetBundleName, out error);
                // A null bundle with no error means it is still loading, so the request waits for
                // a later call.
                if (abundle == null)
                {
                    // The failed request is dequeued before throwing, so the next call moves on to
                    // the following request.
                    if(error != null)
                    {
                        assetBundleLoads.Dequeue();
                        throw new Exception(String.Format("Can't load assetbundle {0}: {1}", req.assetBundleName, error));
                    }
                }
                else
                {
                    Debug.LogFormat("ResourceSystem: asset bundle {0} (and dependencies) took {1:0.0} seconds to load", req.assetBundleName, req.loadTimer.elapsedSeconds);
                    req.loadAllAssetsRequest = abundle.m_AssetBundle.LoadAllAssetsAsync();
                }
            }
            else if(req.loadAllAssetsRequest.isDone)
            {
                // Runs before isDone is set, so the refs exist by the time callers see the request
                // done.
                this.LoadAllAssetsFromLoadedAssetBundle(req);
                req.loadAllAssetsRequest = null;
                req.isDone = true;
                assetBundleLoads.Dequeue();
            }
        }

        /// <summary>
        /// Upper bound on the loads DoUpdate starts in one batch.
        /// </summary>
        static public int MAX_LOADS_PER_FRAME = 30;
        /// <summary>
        /// Wraps a bundle asset in a ref of the matching type; types are matched exactly, except
        /// RuntimeAnimatorController, which also accepts subclasses.
        /// </summary>
        ResourceRefBase GenerateResourceRef(string path, UnityEngine.Object obj)
        {
            Type t = obj.GetType();
            if (t == typeof(GameObject))
            {
                return new ResourceRef<GameObject>(path, obj as GameObject);
            }
            else if (t == typeof(AnimationClip))
            {
                return new ResourceRef<AnimationClip>(path, obj as AnimationClip);
            }
            else if(obj as RuntimeAnimatorController != null)
            {
                return new ResourceRef<RuntimeAnimatorController>(path, obj as RuntimeAnimatorController);
            }
            else if (t == typeof(Material))
            {
                return new ResourceRef<Material>(path, obj as Material);
            }
            else if (t == typeof(Mesh))
            {
                return new ResourceRef<Mesh>(path, obj as Mesh);
            }
            else if (t == typeof(Avatar))
            {
                return new ResourceRef<Avatar>(path, obj as Avatar);
            }
            else if (t == typeof(Shader))
            {
                return new ResourceRef<Shader>(path, obj as Shader);
            }
            else if (t == typeof(Texture2D))
            {
                return new ResourceRef<Texture2D>(path, obj as Texture2D);
            }
            else if (t == typeof(Sprite))
            {
                return new ResourceRef<Sprite>(path, obj as Sprite);
            }

            // Any other type halts through FatalError; the null return lets the caller skip the
            // asset if execution continues.
            FatalError.Halt(String.Format("invalid type: {0}",t));

            return null;
        }


        private void LoadAllAssetsFromLoadedAssetBundle(AssetBundleLoadRequest req)
        {
            SimpleTimer timer = new SimpleTimer();
            UnityEngine.Object[] objs = req.loadAllAssetsRequest.allAssets;
            foreach (var obj in objs)
            {
                // Refs are filed under the object's runtime type, so Load<T> finds them only when
                // T is that type.
                Type objType = obj.GetType();
                if (!this.resources.ContainsKey(objType))
                {
                    this.resources[objType] = new Dictionary<string, ResourceRefBase>();
                }
                // Example: bundle "Chars" and object "Hero" give the key "chars|hero".
                string key = NormalizePath(req.assetBundleName + "|" + obj.name);
                // An existing ref for the key is kept, so handles that callers already hold stay
                // valid and are not replaced.
                if (!this.resources[objType].ContainsKey(key))
                {
                    ResourceRefBase re = this.GenerateResourceRef(key, obj);
                    if (re != null)
                    {
                        this.resources[objType][key] = re;
                    }
                }
            }
            Debug.LogFormat("ResourceSystem: {0} -- Loaded {1} objects in {2:0.0} seconds", req.assetBundleName, objs.Length, timer.elapsedSeconds);
        }

        /// <summary>
        /// Returns the one shared ref for this type and path, creating an unloaded one with no
        /// references on first use; the caller must AddRef and then call RequestLoads for it to
        /// load.
        /// </summary>
        public ResourceRef<T> Load<T>(string path)
            where T : UnityEngine.Object
        {
            Type ty = typeof(T);
            // Lowercasing first makes "UI|Icon" and "ui|icon" the same key, and patch lookups see
            // the lowercased path.
            path = NormalizePath(path);
            
            if(resourcePatches != null && resourcePatches.ContainsKey(path))
            {
                // The replacement path is used as given, not lowercased again.
                path = resourcePatches[path];
            }

            if(this.resources.ContainsKey(ty))
            {
                if(this.resources[ty].ContainsKey(path))
                {
                    return this.resources[ty][path] as ResourceRef<T>;
                }
            }
            else
            {
                this.resources[ty] = new Dictionary<string, ResourceRefBase>();
            }

            // A new ref from a lookup miss has refCount 0, so it is not wanted until someone calls
            // AddRef.
            ResourceRef<T> resource = new ResourceRef<T>(path);
            this.resources[ty][path] = resource;
            return resource;
        }

        IEnumerable<ResourceRefBase> AllResourceRefs()
        {
            foreach (var dict in this.resources.Values)
            {
                foreach (var rr in dict.Values)
                {
                    yield return rr;
                }
            }
        }

        /// <summary>
        /// Linear search by identity over every ref; returns "unknown" when the ref is not
        /// registered.
        /// </summary>
        string GetResourceName(ResourceRefBase res)
        {
            foreach (var dict in this.resources.Values)
            {
                foreach (var keyval in dict)
                {
                    if (keyval.Value == res) return keyval.Key;
                }
            }

            return "unknown";
        }

        public bool RequestLoads()
        {
            // Refuses while a batch is queued or in flight, because rebuilding pendingLoads would
            // drop queued refs and reset the counts.
            if(this.pendingLoads.Count > 0 || this.loadingResources.Count > 0)
            {
                Debug.LogError("Issued ResourceSystem.RequestLoads while one is in progress!");
                return false;
            }

            this.resourceCountLoaded = 0;
            List<ResourceRefBase> reqs = this.AllResourceRefs().Where((x) => x.isWanted).ToList();
            // Orders by bundle, then path, ignoring case, so refs from one bundle sit together and
            // DoUpdate can load them in one batch; refs with no bundle have an empty name and come
            // first.
            reqs.Sort((x,y) =>
            {  
                //group by assetbundle so we minimize the assetbundle loads
                int abundleCmp = x.assetBundle.ToLower().CompareTo(y.assetBundle.ToLower());
                if (abundleCmp != 0) return abundleCmp;
                return x.assetPath.ToLower().CompareTo(y.assetPath.ToLower());
            });
            this.pendingLoads = new Queue<ResourceRefBase>(reqs);
            this.resourceCountToLoad = this.pendingLoads.Count;
            // With nothing to load, DoUpdate never sees a completion, so unreferenced assets are
            // unloaded here instead.
            if (this.resourceCountToLoad == 0)
            {
                this.UnloadUnwanted();
            }
            
            Debug.LogFormat("Loading {0} resources", this.resourceCountToLoad);
            if (Singleton<GlobalVars>.Instance.reportPendingResourceLoads)
                SimpleResourceProfiler.ReportPendingResourceLoads();
            return true;
        }

        public bool UnloadUnwanted()
        {
            bool unloaded = false;
            // Every ref is visited: the unload runs before the OR, so one successful unload does
            // not skip the rest.
            foreach (var r in this.AllResourceRefs())
            {
                var res = r.UnloadIfUnwanted();
                unloaded = unloaded || res;
            }

            return unloaded;
        }

        /// <summary>
        /// Does nothing while the fighter combat resource manager is loading or the application is
        /// unloading unused assets, so loads here do not overlap those.
        /// </summary>
        public void DoUpdate()
        {
            if (Singleton<FighterCombatResourceManager>.Instance.isLoading)
            {
                return;
            }
            if (BattleChasersApplication.isUnloadingUnusedAssets)
            {
                return;
            }

            this.UpdateAssetBundleLoads();

            // Completes refs from the front only; the first unfinished one stops the loop, even if
            // later ones are done.
            while (this.loadingResources.Count > 0)
            {
                ResourceRefBase res = this.loadingResources.Peek();
                if (res.CheckLoadComplete())
                {
                    if (Singleton<GlobalVars>.Instance.reportResourceLoadTimes)
                        SimpleResourceProfiler.RegisterResourceLoadComplete(res);

                    this.resourceCountLoaded++;
                    this.loadingResources.Dequeue();
                    // The completion that brings the loaded count up to the requested count
                    // triggers the unload of unreferenced assets.
                    if (this.resourceCountLoaded == this.resourceCountToLoad)
                    {
                        if (Singleton<GlobalVars>.Instance.reportResourceLoadTimes)
                            SimpleResourceProfiler.ReportResourceLoadTimes();

                        this.UnloadUnwanted();
                    }
                }
                else
                {
                    break;
                }
            }
            // A new batch starts only after every in-flight load has completed.
            if (this.loadingResources.Count == 0)
            {
                if (this.pendingLoads.Count > 0)
                {
                    int loads = 0;
                    bool isFirstFromAssetBundle = true;
                    this.loadingFromAssetBundle = string.Empty;
                    // Takes refs from the front while they share the bundle of the first one that
                    // actually started, up to MAX_LOADS_PER_FRAME; pending "a|1", "a|2", "b|1"
                    // start as a batch of two, and "b|1" waits for a later frame.
                    while (this.pendingLoads.Count > 0 && loads < MAX_LOADS_PER_FRAME)
                    {
                        ResourceRefBase res = this.pendingLoads.Peek();
                        if (isFirstFromAssetBundle || res.assetBundle == this.loadingFromAssetBundle)
                        {
                            this.pendingLoads.Dequeue();
                            if (Singleton<GlobalVars>.Instance.debugLogResourceSystem)
                                Debug.LogFormat("ResourceSystem: Loading {0} '{1}'", res.type.Name, res.debugName);
                            if (res.LoadIfWanted())
                            {
                                loads++;
                                if (isFirstFromAssetBundle)
                                {
                                    this.loadingFromAssetBundle = res.assetBundle;
                                    isFirstFromAssetBundle = false;
                                }
                                this.loadingResources.Enqueue(res);
                            }
                            else
                            {
                                // A ref that stopped being wanted after RequestLoads is dropped
                                // and no longer counted, and it does not set the batch's bundle.
                                this.resourceCountToLoad--;
                            }
                        }
                        else
                        {
                            //break because the next up resource doesn't match the current assetbundle that we're loading of
                            break;
                        }
                    }
                }
                else
                {
                    this.loadingFromAssetBundle = string.Empty;
                }
            }

        }

        /// <summary>
        /// Yields every ref with references, whether or not its asset has finished loading.
        /// </summary>
        public IEnumerable<ResourceRefBase> GetAllLoadedResourceRefsForReport()
        {
            foreach (var type in this.resources.Keys)
            {
                foreach (var path in this.resources[type].Keys)
                {
                    var rref = this.resources[type][path];
                    if (rref.refCount > 0)
                        yield return rref;
                }
            }
        }

        public IEnumerable<ResourceRefBase> GetPendingLoadResourceRefsForReport()
        {
            if (this.pendingLoads != null)
            {
                foreach (var rref in this.pendingLoads)
                {
                    yield return rref;
                }
            }
        }

        public static string NormalizePath(string path)
        {
            // string.ToLower() lowercases by the current culture.
            return path.ToLower();
        }

        /// <summary>
        /// Replaces the patch map entirely; keys are compared with lowercased paths, and null turns
        /// patching off.
        /// </summary>
        public void SetPatches(Dictionary<string, string> patches)
        {
            this.resourcePatches = patches;
        }
    }
}
