/*
 * Holds one loaded asset with its source path, owning bundle, loaded object and a reference count
 * that starts at 1. The constructor decides the asset type from whether a bundle path is given.
 * IsFinished only reports whether the object has been set.
 */
using System;
using UnityEngine;

namespace VELNOTIX
{
    [Serializable]
    public class AssetObject
    {
        public string assetUri;
        public string assetName;
        public string assetbundlePath;
        public UnityEngine.Object obj;
        public AssetBundle assetbundle;
        public AssetType assetType;
        public ObjectType objectType;
        public bool keepInMemory = false;
        public int refCount = 0;

        /// <summary>
        /// Counts the first reference; the unload paths count down to 0 from there.
        /// </summary>
        public AssetObject(string assetName, string assetbundlePath, UnityEngine.Object obj, ObjectType objectType, bool keepInMemory)
        {
            this.assetName = assetName;
            this.assetbundlePath = assetbundlePath;
            this.obj = obj;
            this.objectType = objectType;
            this.keepInMemory = keepInMemory;
            // A null or empty bundle path marks the asset as Resource; any other path, e.g.
            // "ui/main", marks it AssetBundle.
            assetType = string.IsNullOrEmpty(assetbundlePath) ? AssetType.Resource : AssetType.AssetBundle;
            refCount = 1;
        }

        public bool IsFinished
        {
            get { return obj != null; }
        }
    }
}
