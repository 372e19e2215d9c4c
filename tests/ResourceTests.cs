/*
 * Exercises the resource layer against on-disk fixtures. Each bundle file lists its asset paths
 * one per line, and the manifest lists each bundle's dependencies after a colon. ResourceManager's
 * public load, unload and query calls are checked through its private asset cache and its bundle
 * manager's private bundle cache, both read by reflection. Later tests build standalone
 * AssetBundleManager instances to check reference counts and failed loads directly. Host frames
 * drive the async paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace VELNOTIX.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor sets up the fixtures and
    /// Dispose releases the host around every test.
    /// </summary>
    public class ResourceTests : IDisposable
    {
        private readonly Host m_host = new Host();

        /// <summary>
        /// The fixture files are written before Init, so the freshly created manager starts with
        /// the ui.ab to common.ab dependency and both Resources assets in place.
        /// </summary>
        public ResourceTests()
        {
            m_host.Write("Asset/PC/AssetBundles/AssetBundles", "AssetBundleManifest\nui.ab: common.ab\n");
            m_host.Write("Asset/PC/AssetBundles/ui.ab", "assets/ui/Button.prefab\nassets/ui/frame.png\nassets/ui/click.wav\n");
            m_host.Write("Asset/PC/AssetBundles/common.ab", "assets/common/atlas.png\n");
            m_host.Write("data/Resources/Config/ProductInfo.txt", "x");
            m_host.Write("data/Resources/icon.png", "x");
            Host.Fresh<ResourceManager>().Init();
        }

        public void Dispose()
        {
            m_host.Dispose();
        }

        /// <summary>
        /// Reads a private instance field by name. A misspelt name makes GetField return null, and
        /// the test then fails with a NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static Dictionary<string, BundleObject> Bundles()
        {
            // Reaches the bundle cache through the manager's assetbundleMgr field, so it always
            // reflects the current singleton.
            return Field<Dictionary<string, BundleObject>>(Field<AssetBundleManager>(ResourceManager.Ins, "assetbundleMgr"), "bundleCache");
        }

        private static Dictionary<string, AssetObject> Cache()
        {
            return Field<Dictionary<string, AssetObject>>(ResourceManager.Ins, "assetCache");
        }

        [Fact]
        public void SyncLoadGivesTheAssetWithItsDependencyAndTheLastUnloadUnloadsTheBundle()
        {
            GameObject button = ResourceManager.LoadAssetObject<GameObject>("UI", "Button");
            Assert.Equal("Button", button.name);
            // Differently cased bundle and asset names return the same object, so lookups ignore
            // case and the second call is served from the cache.
            Assert.Same(button, ResourceManager.LoadAssetObject<GameObject>("ui", "button"));
            // Loading ui.ab also loads its manifest dependency common.ab. A sorted set makes the
            // comparison independent of dictionary order.
            Assert.Equal(new[] { "common.ab", "ui.ab" }, new SortedSet<string>(Bundles().Keys));

            // Each load added a reference, so the first unload only drops the count from 2 to 1
            // and the object survives.
            ResourceManager.UnloadAssetObject("ui", "button");
            Assert.True(button);
            Assert.Equal(2, Bundles().Count);

            ResourceManager.UnloadAssetObject("ui", "button");
            // After the second unload, Unity's bool operator reports the object as destroyed, and
            // both bundles and the cache entry are gone.
            Assert.False(button);
            Assert.Empty(Bundles());
            Assert.Empty(Cache());
        }

        [Fact]
        public void AsyncLoadGivesTheAssetOverFramesWithItsDependency()
        {
            Texture texture = null;
            bool completed = false;
            ResourceManager.LoadAssetObjectAsync<Texture>("ui", "frame", null, t => { texture = t; completed = true; });
            // The callback has not run before any frame is pumped, so the async path does not
            // complete synchronously for an uncached asset.
            Assert.False(completed);

            Host.RunUntil(() => completed);
            Assert.IsType<Texture2D>(texture);
            Assert.Equal(new[] { "common.ab", "ui.ab" }, new SortedSet<string>(Bundles().Keys));
            // Asset cache keys take the form lowercase bundle file name, "#", then asset name.
            Assert.Equal(ObjectType.Texture, Cache()["ui.ab#frame"].objectType);
        }

        [Fact]
        public void AMissingBundleOrAssetGivesNullAndCachesNothing()
        {
            Assert.Null(ResourceManager.LoadAssetObject<GameObject>("nowhere", "button"));
            Assert.Null(ResourceManager.LoadAssetObject<GameObject>("ui", "nothing"));
            // frame exists in ui.ab but is not a GameObject, so a type mismatch also yields null.
            Assert.Null(ResourceManager.LoadAssetObject<GameObject>("ui", "frame"));

            int calls = 0;
            ResourceManager.LoadAssetObjectAsync<GameObject>("ui", "nothing", null, g => { calls++; Assert.Null(g); });
            ResourceManager.LoadAssetObjectAsync<GameObject>("nowhere", "button", null, g => { calls++; Assert.Null(g); });
            Host.RunUntil(() => calls == 2);

            Assert.Empty(Cache());
            // Failed loads leave no bundles loaded behind, including ui.ab and its dependency.
            Assert.Empty(Bundles());
        }

        [Fact]
        public void UnloadAllKeepsKeepInMemoryAndUnloadByTypeTouchesOnlyThatType()
        {
            // The third argument marks button as kept in memory.
            ResourceManager.LoadAssetObject<GameObject>("ui", "button", true);
            ResourceManager.LoadAssetObject<Texture>("ui", "frame");
            ResourceManager.LoadAssetObject<Texture>("ui", "frame");
            ResourceManager.LoadAssetObject<AudioClip>("ui", "click");
            ResourceManager.LoadAssetObject<Texture>("icon");

            // frame is removed even though it was loaded twice, and so is the Resources icon,
            // while the GameObject and AudioClip entries remain.
            ResourceManager.UnloadAssetObjectType(ObjectType.Texture);
            Assert.Equal(new[] { "ui.ab#button", "ui.ab#click" }, new SortedSet<string>(Cache().Keys));

            ResourceManager.UnloadAllAssetObject();
            Assert.Equal(new[] { "ui.ab#button" }, Cache().Keys);
            // The kept asset holds one reference on ui.ab after everything else is unloaded.
            Assert.Equal(1, Bundles()["ui.ab"].refCount);
        }

        [Fact]
        public void ResourcesLoadAndUnload()
        {
            // The one-argument overload loads from Resources, with the path matched regardless of
            // case.
            TextAsset info = ResourceManager.LoadAssetObject<TextAsset>("config/productinfo");
            Assert.Equal("ProductInfo", info.name);
            Assert.Same(info, ResourceManager.LoadAssetObject<TextAsset>("Config/ProductInfo"));

            ResourceManager.UnloadAssetObject("config/productinfo");
            Assert.True(info);
            ResourceManager.UnloadAssetObject("config/productinfo");
            Assert.False(info);
            Assert.Null(ResourceManager.LoadAssetObject<TextAsset>("config/none"));

            Texture icon = null;
            ResourceManager.LoadAssetObjectAsync<Texture>("icon", null, t => icon = t);
            Host.RunUntil(() => icon != null);
            Assert.Equal("icon", icon.name);
            // A Resources asset is cached under its path, and the async load counts one reference.
            Assert.Equal(1, Cache()["icon"].refCount);
        }

        [Fact]
        public void AllAssetNamesOfABundle()
        {
            // Names come back in the order the bundle file lists them, and the bundle name is
            // matched regardless of case.
            Assert.Equal(new[] { "assets/ui/Button.prefab", "assets/ui/frame.png", "assets/ui/click.wav" }, ResourceManager.GetAllAssetsNameInAB("UI"));
            Assert.Empty(ResourceManager.GetAllAssetsNameInAB("nowhere"));
        }

        private AssetBundleManager Manager(string dependencies)
        {
            // The manifest is rewritten before Init, so each standalone manager sees only the
            // dependencies given here.
            m_host.Write("Asset/PC/AssetBundles/AssetBundles", "AssetBundleManifest\n" + dependencies);
            var manager = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            manager.Init();
            return manager;
        }

        [Fact]
        public void BundleManagerCountsReferencesWithDependencies()
        {
            foreach (string name in new[] { "a", "b", "c" })
                m_host.Write("Asset/PC/AssetBundles/" + name + ".ab", name + ".png\n");
            AssetBundleManager manager = Manager("a.ab: b.ab missing.ab\nb.ab: c.ab\n");
            Dictionary<string, BundleObject> cache = Field<Dictionary<string, BundleObject>>(manager, "bundleCache");
            // Formats the refCount of a, b and c in order, using 0 for a bundle that is not
            // cached. For example, "1 1 2" means a and b have one reference each and c has two.
            Func<string> counts = () => string.Join(" ", new[] { "a.ab", "b.ab", "c.ab" }.Select(k => cache.ContainsKey(k) ? cache[k].refCount : 0));

            // c is counted through b and directly; the missing dependency is left out.
            BundleObject a = manager.LoadAssetBundle("a.ab");
            // The list holds both direct and indirect dependencies.
            Assert.Equal(new[] { "b.ab", "c.ab" }, a.dependBundleObjects.Select(o => o.assetbundlePath));
            Assert.Equal("1 1 2", counts());

            // A second load, from the cache or joining a running load, then one unload leaves one load's counts.
            Assert.Same(a, manager.LoadAssetBundle("a.ab"));
            manager.UnloadAssetBundle("a.ab");
            Assert.Equal("1 1 2", counts());

            BundleObject loaded = null;
            manager.LoadAssetBundleAsync("a.ab", o => loaded = o);
            // A cached bundle calls back synchronously, before any frame runs.
            Assert.Same(a, loaded);
            manager.UnloadAssetBundle("a.ab");
            Assert.Equal("1 1 2", counts());

            manager.UnloadAllAssetBundle();
            // Unloading everything clears the asset bundle reference even on a BundleObject still
            // held by the test.
            Assert.Null(a.assetbundle);
            Assert.Empty(cache);

            int calls = 0;
            manager.LoadAssetBundleAsync("a.ab", o => calls++);
            manager.LoadAssetBundleAsync("a.ab", o => calls++);
            Host.RunUntil(() => calls == 2);
            manager.UnloadAssetBundle("a.ab");
            Assert.Equal("1 1 2", counts());
        }

        [Fact]
        public void ABundleThatFailsToLoadCallsBackNullAndLoadsOnceTheFileIsGood()
        {
            // An empty bundle file makes the load fail.
            m_host.Write("Asset/PC/AssetBundles/bad.ab", "");
            AssetBundleManager manager = Manager("");
            List<BundleObject> results = new List<BundleObject>();
            manager.LoadAssetBundleAsync("bad.ab", results.Add);
            manager.LoadAssetBundleAsync("bad.ab", results.Add);
            Host.RunUntil(() => results.Count == 2, 2);
            manager.LoadAssetBundleAsync("bad.ab", results.Add);
            Host.RunUntil(() => results.Count == 3, 2);
            // Both the concurrent loads and a later retry report null.
            Assert.All(results, Assert.Null);

            // A synchronous load still returns a BundleObject, but with no asset bundle inside it.
            Assert.Null(manager.LoadAssetBundle("bad.ab").assetbundle);
            m_host.Write("Asset/PC/AssetBundles/bad.ab", "bad.png\n");
            BundleObject loaded = null;
            manager.LoadAssetBundleAsync("bad.ab", o => loaded = o);
            Host.RunUntil(() => loaded != null, 2);
            // A failed load is not remembered, so once the file is valid the same name loads
            // successfully.
            Assert.NotNull(loaded.assetbundle);
        }
    }
}
