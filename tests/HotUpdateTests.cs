using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

namespace VELNOTIX.Tests
{
    public class HotUpdateTests : IDisposable
    {
        private readonly Host m_host = new Host();
        private readonly DownloadManager m_downloads;
        private readonly List<string> m_files = new List<string>();
        private readonly List<string> m_errors = new List<string>();
        /// <summary>
        /// Holds the UI types passed to setUITypeCallback, in the order they arrive. Unlike
        /// m_files, this list is never cleared, so its assertions cover every Startup call in the
        /// test.
        /// </summary>
        private readonly List<int> m_prompts = new List<int>();
        /// <summary>
        /// Keeps only the latest progress reported for each URL.
        /// </summary>
        private readonly Dictionary<string, float> m_progress = new Dictionary<string, float>();
        private readonly string m_local;
        private int m_finished;

        public HotUpdateTests()
        {
            // Ends with a slash because the assertions append file paths straight onto it, as in
            // m_local + "a.ab".
            m_local = Path.Combine(m_host.Root, "local") + "/";
            ResourceManager.GenerateObject();
            Host.Fresh<LanguageManager>();
            Host.Fresh<ServerManager>();
            m_downloads = Host.Fresh<DownloadManager>();
            m_downloads.fileProgressCallback = (progress, info) => m_progress[info.URL] = progress;
            m_downloads.fileFinishCallback = info => m_files.Add(info.URL);
            m_downloads.finishCallback = go => m_finished++;
            m_downloads.errorCallback = (text, button, retry) => m_errors.Add(text);
            // A type 2 prompt is accepted by calling its action right away, which lets the
            // download go on. A type 1 prompt is only recorded, and Startup stops waiting when it
            // appears.
            m_downloads.setUITypeCallback = (type, action, text) =>
            {
                m_prompts.Add(type);
                if (type == 2)
                    action();
            };
            // This is the default check reply. Version 1.1 matches the configured ScriptVersion 1,
            // so the resources are taken from www/res without asking for a big update.
            m_host.Write("www/check/pc.txt", "{\"upgradeVersion\":\"1.1\",\"upgradeUri\":\"" + m_host.Url("res/") + "\"}");
        }

        public void Dispose()
        {
            m_host.Dispose();
        }

        // Serves Manifest.txt listing each "url=content" entry, and the files themselves.
        private void Manifest(string scriptVersion, params string[] entries)
        {
            // Example: Manifest("1", "sub/b.ab=beta") writes www/res/sub/b.ab containing beta,
            // under the header line scriptversion, scriptversion, 1, 0. It then appends the line
            // b.ab, sub/b.ab, the MD5 of beta and 4, with the fields separated by tabs and the
            // line ended by CRLF.
            StringBuilder manifest = new StringBuilder("scriptversion\tscriptversion\t" + scriptVersion + "\t0\r\n");
            foreach (string entry in entries)
            {
                string[] parts = entry.Split('=');
                m_host.Write("www/res/" + parts[0], parts[1]);
                string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(parts[1])));
                // The content's string length serves as the size. It equals the byte count only
                // for the ASCII text these tests use.
                manifest.Append(Path.GetFileName(parts[0]) + "\t" + parts[0] + "\t" + md5 + "\t" + parts[1].Length + "\r\n");
            }
            m_host.Write("www/res/Manifest.txt", manifest.ToString());
        }

        private void Startup()
        {
            // The per-run results are reset so that a second Startup counts only its own
            // downloads. m_errors is kept, which is why the https test clears it itself.
            m_finished = 0;
            m_files.Clear();
            m_downloads.Startup(m_local);
            // Waits for the three ways a run can end: finish, any error, or the big-update prompt.
            Host.RunUntil(() => m_finished > 0 || m_errors.Count > 0 || m_prompts.Contains(1));
        }

        private WWWJsonEventArgs Check(string reply)
        {
            m_host.Write("www/check/pc.txt", reply);
            WWWJsonEventArgs result = null;
            ServerManager.Ins.RequestCheckResource(args => result = args);
            Host.RunUntil(() => result != null);
            return result;
        }

        [Fact]
        public void FirstStartupDownloadsEveryFileAndASecondDownloadsNothing()
        {
            // On the first run both files are fetched in manifest order, the only prompt is type
            // 2, and the local Manifest.txt becomes a copy of the server's. On the second run
            // everything matches, so nothing is fetched.
            Manifest("1", "a.ab=alpha", "sub/b.ab=beta");

            Startup();
            Assert.Equal(1, m_finished);
            Assert.Equal(new[] { 2 }, m_prompts);
            Assert.Equal(new[] { "a.ab", "sub/b.ab" }, m_files);
            Assert.Equal("alpha", File.ReadAllText(m_local + "a.ab"));
            Assert.Equal("beta", File.ReadAllText(m_local + "sub/b.ab"));
            Assert.Equal(1f, m_progress["sub/b.ab"]);
            Assert.Equal(File.ReadAllText(Path.Combine(m_host.Root, "www/res/Manifest.txt")), File.ReadAllText(m_local + "Manifest.txt"));

            Startup();
            Assert.Equal(1, m_finished);
            Assert.Empty(m_files);
            Assert.Empty(m_errors);
        }

        [Fact]
        public void AChangedFileDownloadsAgainAndAGoneOneIsDeleted()
        {
            Manifest("1", "a.ab=alpha", "b.ab=beta");
            Startup();

            // The new list changes a.ab and drops b.ab. Only a.ab is fetched again, and the local
            // b.ab is expected to be removed.
            Manifest("1", "a.ab=alpha 2");
            Startup();
            Assert.Equal(new[] { "a.ab" }, m_files);
            Assert.Equal("alpha 2", File.ReadAllText(m_local + "a.ab"));
            Assert.False(File.Exists(m_local + "b.ab"));
        }

        [Fact]
        public void AFailingResUrlFallsBackToTheStandby()
        {
            // No file is ever written under www/missing, so the main check address fails. The run
            // can only finish through the standby one.
            m_host.WriteConfig("missing/{0}.txt", "check/{0}.txt");
            Manifest("1", "a.ab=alpha");

            Startup();
            Assert.Equal(1, m_finished);
            Assert.Equal(new[] { "a.ab" }, m_files);
        }

        [Fact]
        public void AFileThatDiffersFromItsManifestEntryIsNotSaved()
        {
            Manifest("1", "a.ab=alpha");
            // Overwrites the served file after its MD5 was taken from alpha. The download then no
            // longer matches its entry, so it must be reported and not kept.
            m_host.Write("www/res/a.ab", "alpha 2");

            Startup();
            Assert.Equal(0, m_finished);
            Assert.Equal("A resource could not be downloaded:\na.ab", m_errors[0]);
            Assert.False(File.Exists(m_local + "a.ab"));
        }

        [Fact]
        public void AnHttpsResUrlThatKeepsFailingIsNeverFetchedOverHttp()
        {
            Manifest("1", "a.ab=alpha");
            // The same server is named with https. Five runs in a row must all fail without ever
            // falling back to http, so no file arrives. Errors are cleared before each run because
            // any recorded error ends Startup's wait.
            m_host.Write("www/check/pc.txt", "{\"upgradeVersion\":\"1.1\",\"upgradeUri\":\"" + m_host.Url("res/").Replace("http:", "https:") + "\"}");
            for (int i = 0; i < 5; i++)
            {
                m_errors.Clear();
                Startup();
            }
            Assert.Equal(0, m_finished);
            Assert.Empty(m_files);
        }

        [Fact]
        public void AManifestThatCannotBeFetchedReportsTheLanguageText()
        {
            // No manifest is published, so fetching Manifest.txt fails. The one expected error
            // takes its text from Language.txt.
            Startup();
            Assert.Equal(0, m_finished);
            Assert.StartsWith("The resource list could not be downloaded", Assert.Single(m_errors));
        }

        [Fact]
        public void AnotherScriptVersionAsksForTheBigUpdate()
        {
            // Script version 2 in the list differs from the configured 1. The only prompt is then
            // type 1, and no file is fetched.
            Manifest("2", "a.ab=alpha");

            Startup();
            Assert.Equal(new[] { 1 }, m_prompts);
            Assert.Empty(m_files);
            Assert.Equal(0, m_finished);
        }

        [Fact]
        public void VersionRulesOfTheCheckReply()
        {
            ServerManager server = ServerManager.Ins;
            string reply = "{\"upgradeVersion\":\"2.5\",\"upgradeUri\":\"new\",\"oldUpgradeVersion\":\"1.3\",\"oldUpgradeUri\":\"old\",";

            // With forceUpgrade true the new entry is expected, and upgradeVersion 2.5 gives
            // ScriptVersion 2 and AssetsVersion 5.
            Assert.True(Check(reply + "\"forceUpgrade\":true,\"isMaintenance\":true}").Success);
            Assert.Equal(new object[] { "new", 2, 5, true, true }, new object[] { server.UpgradeUri, server.ScriptVersion, server.AssetsVersion, server.ForceUpgrade, server.IsMaintenance });

            // Without forceUpgrade the test expects the old entry: UpgradeUri is old and 1.3 gives
            // 1 and 3. Here the new entry's script part, 2, differs from the configured 1.
            Check(reply + "\"forceUpgrade\":false,\"isMaintenance\":false}");
            Assert.Equal(new object[] { "old", 1, 3, false, false }, new object[] { server.UpgradeUri, server.ScriptVersion, server.AssetsVersion, server.ForceUpgrade, server.IsMaintenance });

            // When upgradeVersion 1.4 has the configured script version 1, the new entry is
            // expected even without forceUpgrade.
            Check("{\"upgradeVersion\":\"1.4\",\"upgradeUri\":\"same\",\"oldUpgradeVersion\":\"0.9\",\"oldUpgradeUri\":\"old\"}");
            Assert.Equal(new object[] { "same", 1, 4 }, new object[] { server.UpgradeUri, server.ScriptVersion, server.AssetsVersion });
        }

        [Fact]
        public void ServerRepliesAndErrors()
        {
            // A reply that is not JSON gives ParseError and leaves IsValidRes false.
            Assert.Equal(WWWJsonEventResultType.ParseError, Check("<html>busy</html>").ErrorType);
            Assert.False(ServerManager.Ins.IsValidRes);

            // Deleting the check file makes the request fail, which is reported as NetError and
            // not as ParseError.
            File.Delete(Path.Combine(m_host.Root, "www/check/pc.txt"));
            WWWJsonEventArgs result = null;
            ServerManager.Ins.RequestCheckResource(args => result = args);
            Host.RunUntil(() => result != null);
            Assert.Equal(WWWJsonEventResultType.NetError, result.ErrorType);

            m_host.Write("www/serverlist.txt", "{\"servers\":[{\"name\":\"one\"}]}");
            result = null;
            // Fetches the serverlist.txt that the config's Url names. The "servers" node comes
            // back serialized compactly.
            ServerManager.Ins.RequestServerList(args => result = args, "127.0.0.1");
            Host.RunUntil(() => result != null);
            Assert.True(result.Success);
            Assert.Equal("[{\"name\":\"one\"}]", result.ResultNode["servers"].ToString());
        }
    }
}
