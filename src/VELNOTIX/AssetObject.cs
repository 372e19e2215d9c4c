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
    }
}
