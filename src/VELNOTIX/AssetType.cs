/*
 * Enumerates three asset source kinds: asset bundle, resource or editor.
 */
using UnityEngine;

namespace VELNOTIX
{
    public enum AssetType
    {
        AssetBundle, Resource, Editor
    }
}
