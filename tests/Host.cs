using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using VELNOTIX;
using Xunit;

// The singletons and the messenger table are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELNOTIX.Tests
{
    /// <summary>
    /// Plays the engine host: a temp data folder (root/data, with root/Asset beside it for
    /// ResourceManager.GetLocalPath), the stand-in game server on a free port serving root/www,
    /// the config pointing at it, and the frame loop.
    /// </summary>
    public class Host : IDisposable
    {
        public readonly string Root = Directory.CreateTempSubdirectory("velnotix").FullName;
        public readonly int Port = FreePort();
        private readonly GameServer m_server;

        public Host()
        {
            m_server = new GameServer(Path.Combine(Root, "www"), Port);
            Application.dataPath = Path.Combine(Root, "data");
            Directory.CreateDirectory(Application.streamingAssetsPath);
            // Language.txt comes from the test output folder. File.Copy would throw if the target
            // already existed, but a new temp root never holds it.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Language.txt"), Path.Combine(Application.streamingAssetsPath, "Language.txt"));
            // The main and standby resource addresses both start as check/{0}.txt. A test that
            // needs one of them to fail calls WriteConfig again.
            WriteConfig("check/{0}.txt", "check/{0}.txt");
        }

        public static int FreePort()
        {
            // Binding to port 0 makes the system pick a free loopback port. The listener stops
            // when it is disposed, which leaves that number for GameServer to bind.
            using (TcpListener probe = new TcpListener(IPAddress.Loopback, 0))
            {
                probe.Start();
                return ((IPEndPoint)probe.LocalEndpoint).Port;
            }
        }

        public string Url(string path)
        {
            return "http://127.0.0.1:" + Port + "/" + path;
        }

        public void WriteConfig(string resPath, string resStandbyPath)
        {
            // The hot-update tests compare server replies and manifests against ScriptVersion 1.
            // Url names serverlist.txt, the file that RequestServerList fetches.
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Config.txt"), "{\"Url\":\"" + Url("serverlist.txt")
                + "\",\"ResUrl\":\"" + Url(resPath) + "\",\"ResUrlStandby\":\"" + Url(resStandbyPath) + "\",\"ScriptVersion\":\"1\"}");
            // The config is reloaded at once, so a WriteConfig call made inside a test applies
            // before the test's next request.
            ConfigManager.Ins.LoadConfigFileInEditor();
        }

        public void Write(string path, string text)
        {
            // Paths are relative to Root, such as www/check/pc.txt. Any missing folders are
            // created first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, path)));
            File.WriteAllText(Path.Combine(Root, path), text);
        }

        // Destroys the manager a test before made, so each test starts from a new one.
        public static T Fresh<T>() where T : Component
        {
            if (VelnoTixSingleton<T>.Ins)
                UnityEngine.Object.Destroy(VelnoTixSingleton<T>.Ins.gameObject);
            VelnoTixSingleton<T>.GenerateObject(typeof(T).Name);
            return VelnoTixSingleton<T>.Ins;
        }

        public static void RunUntil(Func<bool> done, double seconds = 10)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            // Each pass runs one frame and then sleeps 2 ms, which gives background fetches time
            // to progress. Once the deadline passes while done is still false, the assert fails
            // the test with "timed out".
            while (!done())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                PlayerLoop.RunFrame();
                Thread.Sleep(2);
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(2);
            }
        }

        public void Dispose()
        {
            m_server.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
