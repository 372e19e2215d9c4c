using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VELNOTIX
{
    public partial class ResourceManager
    {
        /// <summary>
        /// A cached asset only gains a reference. A new one takes a reference on its bundle, which
        /// its last unload gives back; an asset the bundle lacks gives it back at once.
        /// </summary>
        private T _LoadAssetObject<T>(string assetbundlePath, string assetName, bool keepInMemory) where T : Object
        {
            string assetKey = assetbundlePath + "#" + assetName;
            if (assetCache.ContainsKey(assetKey))
            {
                assetCache[assetKey].refCount++;
                return assetCache[assetKey].obj as T;
            }
            BundleObject bundleObject = assetbundleMgr.LoadAssetBundle(assetbundlePath);
            if (bundleObject == null || bundleObject.assetbundle == null)
                return null;
            T assetObj = bundleObject.assetbundle.LoadAsset(assetName) as T;
            if (assetObj == null)
            {
                assetbundleMgr.UnloadAssetBundle(assetbundlePath);
                return null;
            }
            assetCache.Add(assetKey, new AssetObject(assetName, assetbundlePath, assetObj, GetObjectType<T>(), keepInMemory));
            return assetObj;
        }

        private T _LoadAssetObject<T>(string resouceName, bool keepInMemory) where T : Object
        {
            if (assetCache.ContainsKey(resouceName))
            {
                assetCache[resouceName].refCount++;
                return assetCache[resouceName].obj as T;
            }
            T assetObj = Resources.Load(resouceName) as T;
            if (assetObj != null)
                assetCache.Add(resouceName, new AssetObject(resouceName, null, assetObj, GetObjectType<T>(), keepInMemory));
            return assetObj;
        }

        /// <summary>
        /// A cached entry is counted here, since the coroutine only hands its object on.
        /// </summary>
        private void _LoadAssetObjectAsync<T>(string resouceName, System.Action<float> progress,
            System.Action<T> completed, bool keepInMemory) where T : Object
        {
            AssetObject existAssetObj;
            if (assetCache.TryGetValue(resouceName, out existAssetObj))
                existAssetObj.refCount++;
            StartCoroutine(__LoadAssetObjectAsync<T>(resouceName, existAssetObj, progress, completed, keepInMemory));
        }

        /// <summary>
        /// The bundle is loaded over frames, then the asset; a bundle that can't be had or lacks
        /// the asset calls back null and keeps no reference.
        /// </summary>
        private void _LoadAssetObjectAsync<T>(string assetbundlePath, string assetName, System.Action<float> progress,
            System.Action<T> completed, bool keepInMemory) where T : Object
        {
            string assetKey = assetbundlePath + "#" + assetName;
            if (assetCache.ContainsKey(assetKey))
            {
                assetCache[assetKey].refCount++;
                if (completed != null)
                    completed(assetCache[assetKey].obj as T);
                return;
            }
            assetbundleMgr.LoadAssetBundleAsync(assetbundlePath, (bundleObject) =>
            {
                if (bundleObject == null)
                {
                    if (completed != null)
                        completed(null);
                    return;
                }
                StartCoroutine(__LoadAssetObjectAsync<T>(bundleObject.assetbundle, assetbundlePath, assetName, progress, (assetObj) =>
                {
                    if (assetObj == null)
                        assetbundleMgr.UnloadAssetBundle(assetbundlePath);
                    if (completed != null)
                        completed(assetObj);
                }, keepInMemory));
            });
        }
    }
}
