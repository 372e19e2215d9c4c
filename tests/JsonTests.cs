/*
 * Tests the JSON code from three sides: ModulePluginSerializable round trips, ConfigManager
 * reading Config.txt from the streaming-assets folder, and SimpleJSON's parsing, value casts,
 * output and rejection of malformed text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace VELNOTIX.Tests
{
    public class JsonTests
    {
        [Fact]
        public void PluginListSurvivesSerializeAndDeserialize()
        {
            var saved = new ModulePluginSerializable();
            saved.InitData(new List<ModulePluginInfo>
            {
                new ModulePluginInfo { m_strName = "chat \"beta\"", m_strVersion = "1.2" },
                new ModulePluginInfo { m_strName = "shop", m_strVersion = "3.0" },
            });

            var restored = new ModulePluginSerializable();
            restored.Deserialize(saved.Serialize());

            Assert.Equal(2, restored.m_lstPluginInfo.Count);
            Assert.Equal("chat \"beta\"", restored.m_lstPluginInfo[0].m_strName);
            Assert.Equal("1.2", restored.m_lstPluginInfo[0].m_strVersion);
            Assert.Equal("shop", restored.m_lstPluginInfo[1].m_strName);
        }

        [Fact]
        public void ConfigFileFillsTheSettingsAndAMissingOneLeavesThemNull()
        {
            // This test needs no server, so it makes its own temp root instead of a Host. The
            // finally block deletes the root.
            string root = Directory.CreateTempSubdirectory("velnotix").FullName;
            try
            {
                // Application.dataPath is static. This is one reason Host.cs turns off parallel
                // test runs.
                Application.dataPath = root;
                Directory.CreateDirectory(Application.streamingAssetsPath);
                File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Config.txt"),
                    "{\"Url\":\"http://127.0.0.1:1/list\",\"ResUrl\":\"r/{0}\",\"ResUrlStandby\":\"s/{0}\",\"Platform\":\"PC\"," +
                    "\"ScriptVersion\":\"7\",\"Version\":\"1.0.3\",\"ForumAddress\":\"f\",\"UpdateUrl\":\"u\"}");
                ConfigManager config = ConfigManager.Ins;
                bool called = false;
                var routine = config.LoadConfigFile("Config.txt", ok => called = ok);
                // The routine is drained by hand instead of through StartCoroutine, so no frame
                // loop is involved, and any values it yields are ignored.
                while (routine.MoveNext()) { }

                Assert.True(called);
                Assert.Equal("http://127.0.0.1:1/list", config.srvUrl);
                Assert.Equal("r/{0}", config.resUrl);
                Assert.Equal("s/{0}", config.resUrlStandby);
                Assert.Equal("PC", config.platform);
                Assert.Equal("1.0.3", config.bundleVersion);
                Assert.Equal("f", config.forumAddress);
                Assert.Equal("u", config.updateUrl);
                // The string "7" is expected to be read as the number 7.
                Assert.Equal(7, config.ScriptVersionNum);

                // A missing file is expected to clear the values loaded before it, not keep them:
                // text settings become null and ScriptVersionNum becomes 0.
                config.LoadConfigFileInEditor("Missing.txt");
                Assert.Null(config.srvUrl);
                Assert.Null(config.scriptVersion);
                Assert.Equal(0, config.ScriptVersionNum);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ParseReadsValuesAndWritesThemBack()
        {
            JSONNode node = JSON.Parse(" { \"a\" : { \"b\" : [ 1, -2.5e1, \"x\" ] }, \"s\" : \"q\\\"\\\\\\n\\u0041\", \"t\" : true, \"f\" : false, \"n\" : null } ");

            Assert.Equal("[1,-25,\"x\"]", node["a"]["b"].AsArray.ToString());
            Assert.Equal("q\"\\\nA", (string)node["s"]);
            Assert.True((bool)node["t"]);
            Assert.False((bool)node["f"]);
            // A missing key casts to false and to a null string. The JSON null at "n" also casts
            // to a null string.
            Assert.False((bool)node["missing"]);
            Assert.Null((string)node["missing"]);
            Assert.Null((string)node["n"]);
            // Asking for the wrong kind of node gives null, not an exception.
            Assert.Null(node["s"].AsObject);
            Assert.Null(node.AsArray);

            string text = node.ToString();
            Assert.Equal("{\"a\":{\"b\":[1,-25,\"x\"]},\"s\":\"q\\\"\\\\\\nA\",\"t\":true,\"f\":false,\"n\":null}", text);
            Assert.Equal(text, JSON.Parse(text).ToString());
            // Text that is only whitespace does not throw, and indexing its result gives null.
            Assert.Null(JSON.Parse("  ")["Url"]);
        }

        [Fact]
        public void MalformedTextThrows()
        {
            // The cases are, in order: a missing colon, an unclosed array, an unclosed string,
            // trailing text, a cut-off literal and a second decimal point.
            Assert.Throws<FormatException>(() => JSON.Parse("{\"a\" 1}"));
            Assert.Throws<FormatException>(() => JSON.Parse("[1, 2"));
            Assert.Throws<FormatException>(() => JSON.Parse("\"open"));
            Assert.Throws<FormatException>(() => JSON.Parse("{} extra"));
            Assert.Throws<FormatException>(() => JSON.Parse("nul"));
            Assert.Throws<FormatException>(() => JSON.Parse("1.2.3"));
        }
    }
}
