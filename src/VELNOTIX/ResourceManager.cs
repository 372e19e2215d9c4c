/*
 * Caches assets loaded from AssetBundles or from Resources and counts references, so repeated
 * loads share one object and an asset is released only when its count drops to zero. Entries live
 * in assetCache, keyed by "bundlePath#assetName" for bundle assets and by the bare resource name
 * for Resources assets. The static wrappers lowercase names and append ".ab" to bundle paths, so
 * loads and unloads that differ in case reach the same key. Init must run before any bundle work,
 * because it creates the AssetBundleManager that the bundle paths use. Awake picks the platform
 * folder, which GetLocalPath uses and ServerManager reads to fill its resource URL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VELNOTIX
{
    public partial class ResourceManager : VelnoTixSingleton<ResourceManager>
    {
        /// <summary>
        /// 热更平台包
        /// </summary>
        protected static string platformPath = "Android";

        /// <summary>
        /// AssetBundle管理
        /// </summary>
        protected AssetBundleManager assetbundleMgr;

        /// <summary>
        /// AssetObject缓存
        /// </summary>
        protected Dictionary<string, AssetObject> assetCache = new Dictionary<string, AssetObject>();

        /// <summary>
        /// AssetObject异步加载队列
        /// </summary>
        protected List<string> asyncLoadQueue = new List<string>();


        /// <summary>
        /// Only player platforms are matched exactly. The editor and any platform not listed, such
        /// as Windows, fall to "PC", so an editor session on macOS also gets "PC" rather than
        /// "OSX".
        /// </summary>
        void Awake()
        {
            if (Application.platform == RuntimePlatform.Android)
                platformPath = "Android";
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
                platformPath = "IOS";
            else if (Application.platform == RuntimePlatform.OSXPlayer)
                platformPath = "OSX";
            else
                platformPath = "PC";
        }

        /// <summary>
        /// Compares T by exact type, not by inheritance. Sprite and Texture both map to
        /// ObjectType.Texture, but a subclass such as Texture2D does not equal Texture and falls to
        /// Other. The result tags bundle cache entries, so UnloadAssetObjectType can select them by
        /// category.
        /// </summary>
        private ObjectType GetObjectType<T>() where T : Object
        {
            if (typeof(GameObject) == typeof(T)) return ObjectType.GameObject;
            else if (typeof(Shader) == typeof(T)) return ObjectType.Shader;
            else if (typeof(Texture) == typeof(T) || typeof(Sprite) == typeof(T))
                return ObjectType.Texture;
            else if (typeof(AudioClip) == typeof(T))
                return ObjectType.AudioClip;
            else if (typeof(Material) == typeof(T))
                return ObjectType.Material;
            else if (typeof(Font) == typeof(T))
                return ObjectType.Font;
            else if (typeof(AnimatorOverrideController) == typeof(T))
                return ObjectType.AnimatorOverrideController;
            else if (typeof(Mesh) == typeof(T))
                return ObjectType.Mesh;
            else
                return ObjectType.Other;
        }

        public static string GetPlatformPath()
        {
            return platformPath;
        }

        public static void SetPlatformPath(string platformPath)
        {
            ResourceManager.platformPath = platformPath;
        }

        public static string GetLocalPath()
        {
            // On Android and iOS the folder sits under the writable persistentDataPath. Elsewhere
            // it is an Asset folder beside the data folder, so with platformPath "PC" the result
            // is dataPath + "/../Asset/PC/". The result always ends in a slash.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                return Application.persistentDataPath + "/" + platformPath + "/";

            else return Application.dataPath + "/../Asset/" + platformPath + "/";
        }

        /// <summary>
        /// Loads the bundle synchronously through the AssetBundleManager and lists its asset names.
        /// A missing bundle, or a bundle object without a loaded AssetBundle, yields an empty array
        /// rather than null, so callers can iterate without checks.
        /// </summary>
        private string[] _GetAllAssetsNameInAB(string assetbundlePath)
        {
            string[] allAssetsNameInAB = null;
            BundleObject bundleObject = assetbundleMgr.LoadAssetBundle(assetbundlePath);
            if (bundleObject != null && bundleObject.assetbundle != null)
            {
                allAssetsNameInAB = bundleObject.assetbundle.GetAllAssetNames();
            }
            else allAssetsNameInAB = new string[] { };
            return allAssetsNameInAB;
        }

        /// <summary>
        /// Coroutine for a bundle asset. It polls the AssetBundleRequest once per frame and passes
        /// its progress to the optional callback. On success the completion callback fires first;
        /// then a cache entry is created, or the existing entry's refCount is raised so a later
        /// unload balances this load.
        /// </summary>
        private IEnumerator __LoadAssetObjectAsync<T>(AssetBundle assetbundle, string assetbundlePath, string assetName,
        System.Action<float> progress,System.Action<T> onloadCompleted,bool keepInMemory) where T:Object
        {
            AssetBundleRequest request = assetbundle.LoadAssetAsync(assetName);
            while (!request.isDone)
            {
                if (progress != null)
                    progress.Invoke(request.progress);
                yield return null;
            }
            // The as-cast turns an asset of another type into null, so a wrong T is handled like a
            // failed load: the callback gets null and nothing is cached.
            T assetObj = request.asset as T;
            if (assetObj == null)
            {
                if (onloadCompleted != null)
                    onloadCompleted.Invoke(default(T));

                yield break;
            }
            if (onloadCompleted != null)
                 onloadCompleted.Invoke(assetObj);

            if (assetObj != null)
            {
                string assetKey = assetbundlePath + "#" + assetName;
                if (!assetCache.ContainsKey(assetKey))
                {
                    assetCache.Add(assetKey, new AssetObject(assetName, assetbundlePath, assetObj,GetObjectType<T>(), keepInMemory));
                }
                else assetCache[assetKey].refCount++;
            }
        }

        /// <summary>
        /// Coroutine for a Resources asset. When existAssetObj is given, the wait also ends once
        /// that entry reports IsFinished. Its object is then handed back without touching the cache
        /// or its refCount. In both cases the reported progress comes from the fresh Resources
        /// request.
        /// </summary>
        private IEnumerator __LoadAssetObjectAsync<T>(string resouceName, AssetObject existAssetObj,
            System.Action<float> progress, System.Action<T> onloadCompleted, bool keepInMemory) where T : Object
        {
            ResourceRequest request = Resources.LoadAsync(resouceName);
            while (!request.isDone && (existAssetObj == null || !existAssetObj.IsFinished))
            {
                if (progress != null)
                    progress.Invoke(request.progress);
                yield return null;
            }
            if (existAssetObj != null)
            {
                if (onloadCompleted != null)
                    onloadCompleted.Invoke(existAssetObj.obj as T);
            }
            else
            {
            T assetObj = request.asset as T;
            if (assetObj == null)
            {
                if (onloadCompleted != null)
                    onloadCompleted.Invoke(default(T));
                yield break;
            }
            if (onloadCompleted != null)
                onloadCompleted.Invoke(assetObj);

            if (assetObj != null)
            {
                string assetKey = resouceName;
                if (!assetCache.ContainsKey(assetKey))
                {
                    // Entries added here are tagged ObjectType.GameObject whatever T is, and that
                    // tag decides how _UnloadAssetObject releases them.
                    assetCache.Add(assetKey, new AssetObject(resouceName, null, assetObj, ObjectType.GameObject, keepInMemory));
                }
                else assetCache[assetKey].refCount++;
                }
            }
        }

        /// <summary>
        /// Releases one reference to a Resources entry; at zero or below the entry is dropped from
        /// the cache. Unity's Resources.UnloadAsset cannot take GameObjects, so GameObject-tagged
        /// entries are only forgotten here and left for UnloadUnusedAssets. A name not in the cache
        /// is ignored.
        /// </summary>
        private void _UnloadAssetObject(string resouceName)
        {
            string assetKey = resouceName;
            if (assetCache.ContainsKey(assetKey))
            {
                assetCache[assetKey].refCount--;
                if (assetCache[assetKey].refCount <= 0)
                {
                    if (assetCache[assetKey].objectType != ObjectType.GameObject)
                        Resources.UnloadAsset(assetCache[assetKey].obj);
                    assetCache.Remove(assetKey);
                }
            }
        }

        /// <summary>
        /// Bundle counterpart of the method above. When an entry's references reach zero, it asks
        /// the AssetBundleManager to unload the whole bundle path, once per asset entry that
        /// reaches zero. It then clears the object reference and removes the entry. Unknown keys
        /// are ignored.
        /// </summary>
        private void _UnloadAssetObject(string assetbundlePath, string assetName)
        {
            string assetKey = assetbundlePath + "#" + assetName;
            if (assetCache.ContainsKey(assetKey))
            {
                assetCache[assetKey].refCount--;
                if (assetCache[assetKey].refCount <= 0)
                {
                    assetbundleMgr.UnloadAssetBundle(assetbundlePath);
                    assetCache[assetKey].obj = null;
                    assetCache.Remove(assetKey);
                }
            }
        }

        /// <summary>
        /// Queues each non-resident entry once per outstanding reference, then calls the matching
        /// unload that many times so every count reaches zero; an entry with refCount 3 is unloaded
        /// three times. Collecting first is required because the unload methods remove entries, and
        /// changing a Dictionary while enumerating it throws. Entries with keepInMemory set keep
        /// their counts.
        /// </summary>
        private void _UnloadAllAssetObject()
        {
            List<AssetObject> list = new List<AssetObject>();
            foreach (KeyValuePair<string, AssetObject> kv in assetCache)
            {
                if (kv.Value.keepInMemory == false)
                {
                    for (int i = 0; i < kv.Value.refCount; i++)
                    {
                        list.Add(kv.Value);
                    }
                }
            }
            foreach (AssetObject obj in list)
            {
                // An empty bundle path marks a Resources entry, whose key is the bare name.
                if (string.IsNullOrEmpty(obj.assetbundlePath))
                {
                    _UnloadAssetObject(obj.assetName);
                }
                else
                {
                    _UnloadAssetObject(obj.assetbundlePath, obj.assetName);
                }
            }
        }

        /// <summary>
        /// Same per-reference queueing and unloading as _UnloadAllAssetObject, limited to one
        /// ObjectType.
        /// </summary>
        private void _UnloadAssetObjectType(ObjectType objectType)
        {
            List<AssetObject> list = new List<AssetObject>();
            foreach (KeyValuePair<string, AssetObject> kv in assetCache)
            {
                if (kv.Value.keepInMemory == false &&
                    kv.Value.objectType == objectType)
                {
                    for (int i = 0; i < kv.Value.refCount; i++)
                    {
                        list.Add(kv.Value);
                    }
                }
            }
            foreach (AssetObject obj in list)
            {
                if (string.IsNullOrEmpty(obj.assetbundlePath))
                {
                    _UnloadAssetObject(obj.assetName);
                }
                else
                {
                    _UnloadAssetObject(obj.assetbundlePath, obj.assetName);
                }
            }
        }

        /// <summary>
        /// ResourceManager初始化
        /// </summary>
        public void Init()
        {
            // Creates the AssetBundleManager on a child object of the singleton. Until this runs,
            // assetbundleMgr is null and every bundle-path call throws a NullReferenceException.
            GameObject goAssetBundleManager = new GameObject("AssetBundleManager");
            goAssetBundleManager.transform.SetParent(Ins.transform);
            Ins.assetbundleMgr = goAssetBundleManager.AddComponent<AssetBundleManager>();
            Ins.assetbundleMgr.Init();
        }

        /// <summary>
        /// 同步加载时获取AB中所有的AssetName
        /// </summary>
        /// <param name="assetbundlePath">AB资源的存放地址，例:音频资源的地址为 fightsystem/sound/sound</param>
        public static string[] GetAllAssetsNameInAB(string assetbundlePath)
        {
            if (Ins != null && assetbundlePath != null)
            {
                // For example, "FightSystem/Sound/Sound" becomes "fightsystem/sound/sound.ab", the
                // same form the load and unload wrappers produce.
                return Ins._GetAllAssetsNameInAB(assetbundlePath.ToLower() + ".ab");
            }
            else return new string[] { };
        }



        /// <summary>
        /// 同步加载AB资源的Asset，在多处加载时，只会加载1次，并不会加载多次
        /// </summary>
        /// <typeparam name="T">具体物体类型，非物体不可使用</typeparam>
        /// <param name="assetbundlePath">AB资源的存放地址，例:音频资源的地址为 fightsystem/sound/sound</param>
        /// <param name="assetbundleName">Asset的名字</param>
        /// <param name="keepInMemory">是否驻留内存</param>
        public static T LoadAssetObject<T>(string assetbundlePath, string assetbundleName, bool keepInMemory = false) where T : Object
        {
            if (Ins != null && assetbundleName != null)
            {
                // Both path and name are lowercased, so this call, its async twin and
                // UnloadAssetObject build the same cache key.
                return Ins._LoadAssetObject<T>(assetbundlePath.ToLower() + ".ab",
                    assetbundleName.ToLower(),keepInMemory);
            }
            return default(T);
        }

        /// <summary>
        /// 同步加载Resources下的Asset，在多处加载时，只会加载1次，并不会加载多次
        /// </summary>
        /// <typeparam name="T">具体物体类型，非物体不可使用</typeparam>
        /// <param name="resouceName">resources的名字,例:Resources.Load<T>("config/productinfo")其中resouceName是 "config/productinfo"</param>
        /// <param name="keepInMemory">是否驻留内存</param>
        public static T LoadAssetObject<T>(string resouceName, bool keepInMemory = false) where T : Object
        {
            if (Ins != null)
            {
                return Ins._LoadAssetObject<T>(resouceName.ToLower(), keepInMemory);
            }
            return default(T);
        }

        /// <summary>
        /// 异步加载资源
        /// </summary>
        /// <param name="resouceName">resources的名字,例:Resources.Load<T>("config/productinfo")其中resouceName是 "config/productinfo"</param>
        /// <param name="progress">加载进度，取值范围(0，1)，1时结束</param>
        /// <param name="completed">加载结束的回调</param>
        /// <param name="keepInMemory">是否驻留内存</param>
        public static void LoadAssetObjectAsync<T>(string resouceName, System.Action<float> progress,
            System.Action<T> completed, bool keepInMemory = false) where T : Object
        {
            if (Ins != null)
            {
                // Nothing starts when the singleton does not exist, so completed is then never
                // called.
                Ins._LoadAssetObjectAsync<T>(resouceName.ToLower(),
                    progress,completed,keepInMemory);
            }
        }

        /// <summary>
        /// 异步加载AB资源的Asset
        /// </summary>
        /// <typeparam name="T">加载的主资源类型</typeparam>
        /// <param name="assetbundlePath">AB资源的存放地址，例:音频资源的地址为 fightsystem/sound/sound</param>
        /// <param name="assetbundleName">ab包中asset的名字</param>
        /// <param name="progress">加载进度</param>
        /// <param name="completed">加载结束（无论成功失败）的回调</param>
        /// <param name="keepInMemory">是否驻留内存</param>
        public static void LoadAssetObjectAsync<T>(string assetbundlePath, string assetbundleName,
            System.Action<float> progress,System.Action<T> completed, bool keepInMemory = false) where T : Object
        {
            if (Ins != null)
            {
                Ins._LoadAssetObjectAsync<T>(assetbundlePath.ToLower() + ".ab",
                    assetbundleName.ToLower(), progress, completed, keepInMemory);
            }
        }

        /// <summary>
        /// 卸载资源，同一种资源多处加载时，只有当所有使用者都卸载后才会真正卸载
        /// </summary>
        /// <param name="assetbundlePath">AB资源的存放地址，例:音频资源的地址为 fightsystem/sound/sound</param>
        /// <param name="assetbunldeName">ab包中asset的名字</param>
        public static void UnloadAssetObject(string assetbundlePath, string assetbunldeName)
        {
            if (Ins != null)
            {
                // Must receive the same path and name as the matching load. Each call releases one
                // reference.
                Ins._UnloadAssetObject(assetbundlePath.ToLower() + ".ab",
                    assetbunldeName.ToLower());
            }
        }

        /// <summary>
        /// 卸载资源，同一种资源多处加载时，只有当所有使用者都卸载后才会真正卸载
        /// </summary>
        /// <param name="resouceName">resources的名字,例:Resources.Load<T>("config/productinfo")其中resouceName是 "config/productinfo"</param>
        public static void UnloadAssetObject(string resouceName)
        {
            if (Ins != null)
            {
                Ins._UnloadAssetObject(resouceName.ToLower());
            }
        }

        /// <summary>
        /// 卸载所有的资源
        /// </summary>
        public static void UnloadAllAssetObject()
        {
            if (Ins != null)
            {
                Ins._UnloadAllAssetObject();
            }
        }

        /// <summary>
        /// 卸载指定类型的资源
        /// </summary>
        /// <param name="objectType">具体类型</param>
        public static void UnloadAssetObjectType(ObjectType objectType)
        {
            if (Ins != null)
            {
                Ins._UnloadAssetObjectType(objectType);
            }
        }

        /// <summary>
        /// 清理内存, 在加载关卡资 源的时候可以调用一次
        /// 类似于销毁场景的效果
        /// </summary>
        public static void UnloadUnusedAssets()
        {
            // Resources.UnloadUnusedAssets runs asynchronously and its AsyncOperation is not
            // waited on, so the GC.Collect that follows may run before the unload finishes.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
}
