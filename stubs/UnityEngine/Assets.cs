// Stand-in for the Unity engine (not Unity itself): asset bundles, Resources and the asset types.
// A stand-in bundle file is UTF-8 text, one asset path a line; the manifest bundle starts with the
// line "AssetBundleManifest" and has a line "bundle: dependency ..." for each bundle. An asset's
// type follows its extension and its name is its file name without extension. An empty file is
// not a bundle and fails to load, as a damaged one does in the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Shader : Object { }
    public class Material : Object { }
    public class AudioClip : Object { }
    public class Font : Object { }
    public class AnimatorOverrideController : Object { }
    public class Mesh : Object { }
    public class TextAsset : Object { }

    public class AssetBundle : Object
    {
        private string[] m_assetPaths;
        private readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
                return null;
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            bundle.m_assetPaths = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // The file is read at once during the call, and the request only waits a frame for
            // isDone, where Unity reads the bundle in the background.
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        }

        // By path or by name, in any case; the same object while the bundle stays loaded.
        public Object LoadAsset(string name)
        {
            if (m_assetPaths.Length > 0 && m_assetPaths[0] == "AssetBundleManifest")
                return name == "AssetBundleManifest" ? new AssetBundleManifest(m_assetPaths.Skip(1)) : null;
            string path = m_assetPaths.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(p), name, StringComparison.OrdinalIgnoreCase));
            if (path == null)
                return null;
            Object asset;
            if (!m_loaded.TryGetValue(path, out asset))
                m_loaded[path] = asset = CreateAsset(path);
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return new AssetBundleRequest { asset = LoadAsset(name) };
        }

        public string[] GetAllAssetNames()
        {
            return (string[])m_assetPaths.Clone();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_loaded.Values)
                    Destroy(asset);
            }
            m_loaded.Clear();
            Destroy(this);
        }

        internal static Object CreateAsset(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Object asset;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".prefab": return new GameObject(name);
                case ".png": case ".jpg": asset = new Texture2D(); break;
                case ".mat": asset = new Material(); break;
                case ".shader": asset = new Shader(); break;
                case ".wav": case ".ogg": case ".mp3": asset = new AudioClip(); break;
                case ".ttf": asset = new Font(); break;
                case ".overridecontroller": asset = new AnimatorOverrideController(); break;
                case ".fbx": case ".obj": asset = new Mesh(); break;
                default: asset = new TextAsset(); break;
            }
            asset.name = name;
            return asset;
        }
    }

    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, string[]> m_dependencies = new Dictionary<string, string[]>();

        internal AssetBundleManifest(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                string[] parts = line.Split(':');
                m_dependencies[parts[0].Trim()] = parts.Length > 1 ? parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
            }
        }

        // Dependencies of dependencies included, each once.
        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> all = new List<string>();
            Queue<string> pending = new Queue<string>(new[] { assetBundleName });
            while (pending.Count > 0)
            {
                string[] dependencies;
                if (!m_dependencies.TryGetValue(pending.Dequeue(), out dependencies))
                    continue;
                foreach (string dependency in dependencies.Where(d => d != assetBundleName && !all.Contains(d)))
                {
                    all.Add(dependency);
                    pending.Enqueue(dependency);
                }
            }
            return all.ToArray();
        }
    }

    // Done from the frame after it was made.
    public class AsyncOperation : YieldInstruction
    {
        private readonly int m_doneFrame = Time.frameCount + 1;

        public bool isDone
        {
            get { return Time.frameCount >= m_doneFrame; }
        }

        public float progress
        {
            // Jumps from 0 to 1, where Unity also reports values in between while loading.
            get { return isDone ? 1f : 0f; }
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // Loads dataPath/Resources/<path>.<any extension>, in any case.
    public static class Resources
    {
        public static Object Load(string path)
        {
            string root = Path.Combine(Application.dataPath, "Resources");
            if (!Directory.Exists(root))
                return null;
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                if (string.Equals(relative.Substring(0, relative.Length - Path.GetExtension(relative).Length), path, StringComparison.OrdinalIgnoreCase))
                    return AssetBundle.CreateAsset(relative);
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest { asset = Load(path) };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            Object.Destroy(assetToUnload);
        }

        // The stand-in holds no asset that nothing references, so there is nothing to free.
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
