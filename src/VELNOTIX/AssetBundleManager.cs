/*
 * Loads Unity asset bundles from a local folder, either at once or through a coroutine, and keeps
 * one cached BundleObject per path with a reference count. Init must run first, because it sets
 * the base folder and reads the manifest that lists each bundle's dependencies. Each load adds a
 * reference to the bundle and, recursively, to its dependencies. UnloadAssetBundle releases one
 * reference the same way and unloads any bundle whose count drops to zero. Paths being loaded
 * asynchronously are kept in asyncLoadQueue, so a second request for one of them joins that load's
 * completion callback instead of starting another.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace VELNOTIX
{
    /// <summary>
    /// One cache entry per bundle path: the loaded bundle, its outstanding references, the entries
    /// of the dependencies that loaded, and the callback for asynchronous callers waiting on it.
    /// </summary>
    [Serializable]
    public class BundleObject
    {
        public string assetbundlePath;
        public AssetBundle assetbundle;
        /// <summary>
        /// Each successful load call adds one and UnloadAssetBundle subtracts one; at zero or below
        /// the bundle is unloaded and the entry leaves the cache.
        /// </summary>
        public int refCount;
        [NonSerialized]
        public List<BundleObject> dependBundleObjects = new List<BundleObject>();
        /// <summary>
        /// Set by the coroutine that loads this bundle and invoked once, with the entry or with
        /// null if the file is missing or fails to load; callers joining a load in flight add their
        /// handlers to it.
        /// </summary>
        public System.Action<BundleObject> onComplete;
    }
    //管理 增加引用 ，卸载引用， 记录assetbundle 对应的资源
    public class AssetBundleManager : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the path relative to m_bundlePath, the same name the manifest uses.
        /// </summary>
        protected Dictionary<string, BundleObject> bundleCache = new Dictionary<string, BundleObject>();

        //支持子目录
        protected AssetBundleManifest manifest;
        protected string m_bundlePath;

        //local  不使用资源管理接口 保证启动时加载流程
        public void Init()
        {
            // If the manifest bundle file cannot be loaded, manifest stays null and every later
            // load skips dependencies.
            m_bundlePath = ResourceManager.GetLocalPath() + "AssetBundles/";
            AssetBundle bundlefile = AssetBundle.LoadFromFile(m_bundlePath + "AssetBundles");
            if(bundlefile != null)
                manifest = bundlefile.LoadAsset("AssetBundleManifest") as AssetBundleManifest;            
        }
        //local 和 download 目录下 都不存在 返回null；
        public BundleObject LoadAssetBundle(string assetbundlePath)
        {
            BundleObject bundleObject = null;
            if (!bundleCache.ContainsKey(assetbundlePath))
            {
                bundleObject = new BundleObject();          
                // A missing file returns null with nothing cached and no reference taken.
                if (!File.Exists(m_bundlePath + assetbundlePath))
                {
                    return null;
                }
                
                // If Unity cannot load the file, the entry is still cached with a null bundle, and
                // LoadAssetBundleAsync later loads such an entry again.
                bundleObject.assetbundle = AssetBundle.LoadFromFile(m_bundlePath + assetbundlePath);
                // Starts at 0 because the shared increment below gives the first caller its single
                // reference.
                bundleObject.refCount = 0;
                bundleObject.assetbundlePath = assetbundlePath;
                //缓存
                bundleCache[assetbundlePath] = bundleObject;
              
                // Caching before this loop means a dependency that refers back to this path is
                // served from the cache rather than loaded again.
                if (manifest != null)
                {
                    //递归所有依赖
                    var dependencies = manifest.GetAllDependencies(assetbundlePath);
                    foreach (var dependPath in dependencies)
                    {
                        if (dependPath == assetbundlePath) continue;                        
                        // GetAllDependencies returns indirect dependencies too, and each recursive
                        // load also loads its own, so a shared dependency gets several references:
                        // with A needing B and B needing C, loading A leaves B at 1 and C at 2,
                        // and unloading A takes both back to 0.
                        var dependBundleObject = LoadAssetBundle(dependPath);
                        // A missing dependency is left out of the list.
                        if (dependBundleObject != null)
                            bundleObject.dependBundleObjects.Add(dependBundleObject);
                    }
                }
                
            }
            else
            {
                bundleObject = bundleCache[assetbundlePath];
                // A cache hit references its dependencies again, as a new load does, since
                // UnloadAssetBundle releases them on every unload.
                foreach (BundleObject dependBundleObject in bundleObject.dependBundleObjects)
                    LoadAssetBundle(dependBundleObject.assetbundlePath);
            }

            // Both branches end here, so a bundle loaded twice has refCount 2 and needs two
            // unloads.
            bundleObject.refCount++;
            return bundleObject;
        }

        /// <summary>
        /// Hands the bundle to onloadCompleted in one of three ways: by joining a load in flight,
        /// by answering at once from the cache, or by starting the coroutine; the callback can
        /// therefore run before this method returns or some frames later.
        /// </summary>
        public void LoadAssetBundleAsync(string assetbundlePath,System.Action<BundleObject> onloadCompleted)
        {
            //正在加载
            if (asyncLoadQueue.Contains(assetbundlePath))
            {                 
                // Joins the load already running: takes a reference and waits on the same
                // completion callback, which then references the dependencies as a cache hit does.
                bundleCache[assetbundlePath].refCount++;
		        bundleCache[assetbundlePath].onComplete += delegate (BundleObject loaded)
                {
                    if (loaded != null)
                        foreach (BundleObject obj in loaded.dependBundleObjects)
                            LoadAssetBundle(obj.assetbundlePath);
                    onloadCompleted(loaded);
                };
                return;
            }          
            //资源正在常驻内存 从缓存中返回
            if (bundleCache.ContainsKey(assetbundlePath))
            {
                BundleObject bundle = bundleCache[assetbundlePath];
                // A null bundle means a synchronous load could not load the file, so it is loaded
                // again.
                if (bundle.assetbundle != null)
                {
                    bundle.refCount++;
                    // Each dependency gets a reference too, with its own dependencies, matching
                    // UnloadAssetBundle, which releases them.
                    foreach(BundleObject obj in bundle.dependBundleObjects)
                    {
                        LoadAssetBundle(obj.assetbundlePath);
                    }                
                    onloadCompleted(bundle);
                    return;
                }
                StartCoroutine(_LoadAssetBundleAsync(assetbundlePath, onloadCompleted));
            }
            else
            {
                StartCoroutine(_LoadAssetBundleAsync(assetbundlePath, onloadCompleted));
            }
        }

         /// <summary>
         /// Paths whose loading coroutine is still running; each is added when the coroutine starts
         /// and removed when it finishes or fails.
         /// </summary>
         protected List<string> asyncLoadQueue = new List<string>();
        //主线程异步加载 assetbundle
        protected IEnumerator _LoadAssetBundleAsync(string assetbundlePath,System.Action<BundleObject> onloadCompleted)
        {
            // Marking the path before the first yield makes any request for it in the meantime
            // join this load.
            asyncLoadQueue.Add(assetbundlePath);
            BundleObject bundleObject = null;
            if (!bundleCache.ContainsKey(assetbundlePath))
            {
                bundleObject = new BundleObject();
                // The caller's single reference; unlike the synchronous path, no increment follows
                // later.
                bundleObject.refCount = 1;
                bundleObject.assetbundlePath = assetbundlePath;
        		bundleObject.onComplete = onloadCompleted;
                bundleCache[assetbundlePath] = bundleObject;
            }
            else
            {
                // A cached entry left without a bundle is loaded again for this caller alone.
                bundleObject = bundleCache[assetbundlePath];
                bundleObject.refCount++;
                bundleObject.onComplete = onloadCompleted;
            }
            // 文件不存在
            if (!File.Exists(m_bundlePath + assetbundlePath))
            {
                // Dropping both the queue mark and the cache entry lets a later request try again;
                // every handler on onComplete, joiners included, receives null.
                asyncLoadQueue.Remove(assetbundlePath);
                bundleCache.Remove(assetbundlePath);
        		bundleObject.onComplete(null);
                yield break;
            }
           
            AssetBundleCreateRequest createRequest = AssetBundle.LoadFromFileAsync(m_bundlePath + assetbundlePath);
            yield return createRequest;
            if (createRequest.assetBundle == null)
            {
               Debug.LogError(" Load AssetBundle error:"+ assetbundlePath);
               asyncLoadQueue.Remove(assetbundlePath);
               bundleCache.Remove(assetbundlePath);
               bundleObject.onComplete(null);
               yield break;

            }
           
            if (!createRequest.isDone)
            {
                yield break;
            }

            // needLoad counts dependencies still pending, and each callback decrements it, adding
            // the entry if it loaded. Callbacks can run inside LoadAssetBundleAsync itself on a
            // cache hit, so the count is set in full before the loop. With dependencies X (cached)
            // and Y (not cached): the count is 2, drops to 1 at once, and drops to 0 when Y's
            // coroutine ends.
            Action<BundleObject> onloadDependComplete = null;
            int needLoad = 0;
            onloadDependComplete = delegate (BundleObject obj)
            {

                if (obj != null)
                    bundleObject.dependBundleObjects.Add(obj);
                needLoad--;
            };

            bundleObject.assetbundle = createRequest.assetBundle;

            // Without a manifest, as on the synchronous path, no dependency is loaded.
            var dependencies = manifest != null ? manifest.GetAllDependencies(assetbundlePath) : new string[0];
            needLoad = dependencies.Length;
            foreach (var dependPath in dependencies)
            {

                if (dependPath == assetbundlePath)
                {
                    needLoad--;
                    continue;
                }
                //异步加载依赖
                LoadAssetBundleAsync(dependPath, onloadDependComplete);
            }

            //wait all ref depend completed ，don't wait check before onloadCompleted 
            while (needLoad > 0)
            {
                // Polls once per frame; failed dependencies still count down, through a null
                // callback.
                yield return new WaitForEndOfFrame();
            }
            // Joined callers' handlers run here too, before the path leaves the queue.
            bundleObject.onComplete(bundleObject);
            asyncLoadQueue.Remove(assetbundlePath);
           
        }


        /// <summary>
        /// Releases one reference from the bundle, then one from each listed dependency
        /// recursively, and unloads the bundle once its own count reaches zero.
        /// </summary>
        public void UnloadAssetBundle(string assetbundlePath)
        {
            if (bundleCache.ContainsKey(assetbundlePath))
            {
              
                bundleCache[assetbundlePath].refCount--;
                List<BundleObject> dependenceBundles = bundleCache[assetbundlePath].dependBundleObjects;
                foreach (BundleObject bo in dependenceBundles)
                {
                    // Self entries and dependencies already at zero or below are not released
                    // again.
                    if (bo.assetbundlePath != assetbundlePath && bo.refCount>0)
                    {
                        UnloadAssetBundle(bo.assetbundlePath);
                    }
                }

                // Checked again because the recursive unloads above can already have removed this
                // path from the cache.
                if (bundleCache.ContainsKey(assetbundlePath) && bundleCache[assetbundlePath].refCount <= 0)
                {
                    if (bundleCache[assetbundlePath].assetbundle != null)
                    {
                        // Unload(true) also destroys assets already loaded from the bundle.
                        bundleCache[assetbundlePath].assetbundle.Unload(true);
                        bundleCache[assetbundlePath].assetbundle = null;
                    }
                    bundleCache.Remove(assetbundlePath);
                }

            }
        }

        public void UnloadAllAssetBundle()
        {
            // The keys are copied because UnloadAssetBundle removes entries while the loop runs.
            // Each key gets one call, so a bundle holding more references stays cached, and keys
            // already removed by earlier recursion are ignored.
            foreach(var key in new List<string>(bundleCache.Keys))
            {         
                UnloadAssetBundle(key);
            }
        }

    }
}
