using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace VELNOTIX.Tests
{
    public class ResourceTests : IDisposable
    {
        private readonly Host m_host = new Host();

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

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static Dictionary<string, BundleObject> Bundles()
        {
            return Field<Dictionary<string, BundleObject>>(Field<AssetBundleManager>(VelnoTixSingleton<ResourceManager>.Ins, "assetbundleMgr"), "bundleCache");
        }

        private static Dictionary<string, AssetObject> Cache()
        {
            return Field<Dictionary<string, AssetObject>>(VelnoTixSingleton<ResourceManager>.Ins, "assetCache");
        }

        [Fact]
        public void SyncLoadGivesTheAssetWithItsDependencyAndTheLastUnloadUnloadsTheBundle()
        {
            GameObject button = ResourceManager.LoadAssetObject<GameObject>("UI", "Button");
            Assert.Equal("Button", button.name);
            Assert.Same(button, ResourceManager.LoadAssetObject<GameObject>("ui", "button"));
            Assert.Equal(new[] { "common.ab", "ui.ab" }, new SortedSet<string>(Bundles().Keys));

            ResourceManager.UnloadAssetObject("ui", "button");
            Assert.True(button);
            Assert.Equal(2, Bundles().Count);

            ResourceManager.UnloadAssetObject("ui", "button");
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
            Assert.False(completed);

            Host.RunUntil(() => completed);
            Assert.IsType<Texture2D>(texture);
            Assert.Equal(new[] { "common.ab", "ui.ab" }, new SortedSet<string>(Bundles().Keys));
            Assert.Equal(ObjectType.Texture, Cache()["ui.ab#frame"].objectType);
        }

        [Fact]
        public void AMissingBundleOrAssetGivesNullAndCachesNothing()
        {
            Assert.Null(ResourceManager.LoadAssetObject<GameObject>("nowhere", "button"));
            Assert.Null(ResourceManager.LoadAssetObject<GameObject>("ui", "nothing"));
            Assert.Null(ResourceManager.LoadAssetObject<GameObject>("ui", "frame"));

            int calls = 0;
            ResourceManager.LoadAssetObjectAsync<GameObject>("ui", "nothing", null, g => { calls++; Assert.Null(g); });
            ResourceManager.LoadAssetObjectAsync<GameObject>("nowhere", "button", null, g => { calls++; Assert.Null(g); });
            Host.RunUntil(() => calls == 2);

            Assert.Empty(Cache());
            Assert.Empty(Bundles());
        }

        [Fact]
        public void UnloadAllKeepsKeepInMemoryAndUnloadByTypeTouchesOnlyThatType()
        {
            ResourceManager.LoadAssetObject<GameObject>("ui", "button", true);
            ResourceManager.LoadAssetObject<Texture>("ui", "frame");
            ResourceManager.LoadAssetObject<Texture>("ui", "frame");
            ResourceManager.LoadAssetObject<AudioClip>("ui", "click");
            ResourceManager.LoadAssetObject<Texture>("icon");

            ResourceManager.UnloadAssetObjectType(ObjectType.Texture);
            Assert.Equal(new[] { "ui.ab#button", "ui.ab#click" }, new SortedSet<string>(Cache().Keys));

            ResourceManager.UnloadAllAssetObject();
            Assert.Equal(new[] { "ui.ab#button" }, Cache().Keys);
            Assert.Equal(1, Bundles()["ui.ab"].refCount);
        }

        [Fact]
        public void ResourcesLoadAndUnload()
        {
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
            Assert.Equal(1, Cache()["icon"].refCount);
        }

        [Fact]
        public void AllAssetNamesOfABundle()
        {
            Assert.Equal(new[] { "assets/ui/Button.prefab", "assets/ui/frame.png", "assets/ui/click.wav" }, ResourceManager.GetAllAssetsNameInAB("UI"));
            Assert.Empty(ResourceManager.GetAllAssetsNameInAB("nowhere"));
        }

        [Fact]
        public void BundleManagerCountsReferencesWithDependencies()
        {
            var manager = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            manager.Init();
            BundleObject ui = manager.LoadAssetBundle("ui.ab");
            Assert.Same(ui, manager.LoadAssetBundle("ui.ab"));
            BundleObject common = Assert.Single(ui.dependBundleObjects);
            Assert.Equal(2, ui.refCount);
            Assert.Equal(1, common.refCount);

            manager.UnloadAssetBundle("ui.ab");
            Assert.NotNull(ui.assetbundle);
            Assert.Null(common.assetbundle);

            BundleObject loaded = null;
            manager.LoadAssetBundleAsync("ui.ab", b => loaded = b);
            Assert.Same(ui, loaded);
            Assert.Equal(2, ui.refCount);

            manager.UnloadAllAssetBundle();
            manager.UnloadAllAssetBundle();
            Assert.Null(ui.assetbundle);
        }
    }
}
