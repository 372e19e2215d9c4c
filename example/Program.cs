// Plays the engine host's part on the engine stand-in: loads the config, creates the managers,
// runs the hot update against the stand-in game server, loads a downloaded asset, posts one
// web-service call, and drives frames until all is done. Run from the repository root.
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using VELNOTIX;

static class Program
{
    static int Main()
    {
        // This is set first because streamingAssetsPath and Resources.Load both build on dataPath,
        // and LanguageManager reads its table from streamingAssetsPath on Awake.
        Application.dataPath = Path.GetFullPath("src");
        ConfigManager.Ins.LoadConfigFileInEditor();
        using (new GameServer(Path.GetFullPath("stubs/GameServer/www"), new Uri(ConfigManager.Ins.srvUrl).Port))
        {
            LanguageManager.GenerateObject("LanguageManager");
            ServerManager.GenerateObject("ServerManager");
            WebServiceManager.GenerateObject("WebServiceManager");
            DownloadManager.GenerateObject("DownloadManager");
            ResourceManager.GenerateObject("ResourceManager");

            // Both flags are set from the callbacks below: done ends the frame loop and failed
            // picks the exit code.
            bool done = false, failed = false;
            DownloadManager downloads = DownloadManager.Ins;
            downloads.totalProgressCallback = (loaded, total, speed) => Console.WriteLine("progress: {0}/{1} bytes", loaded, total);
            downloads.fileFinishCallback = (info) => Console.WriteLine("downloaded: " + info.URL);
            downloads.errorCallback = (message, button, retry) =>
            {
                Console.WriteLine("error: " + message);
                // An error ends the run as a failure without calling retry.
                failed = done = true;
            };
            downloads.setUITypeCallback = (type, action, text) =>
            {
                Console.WriteLine("prompt {0}: {1}", type, type == 2 ? "download " + text + " MB? yes" : text);
                // Only a type 2 prompt is accepted, by calling action. Other prompts are printed
                // and left unanswered.
                if (type == 2)
                    action();
            };
            downloads.finishCallback = (go) =>
            {
                // Runs once the downloads finish. ResourceManager is set up before the first asset
                // load, and a missing asset marks failure but still lets the web-service call go
                // out.
                ResourceManager.Ins.Init();
                GameObject button = ResourceManager.LoadAssetObject<GameObject>("ui", "button");
                Console.WriteLine("asset ui/button: " + (button ? button.name + " (" + button.GetType().Name + ")" : "null"));
                failed |= !button;

                WSServerInfoImpl serverInfo = WebServiceManager.Ins.ServerInfoImpl;
                serverInfo.OnResponse += (success, text) =>
                {
                    Console.WriteLine("server info ({0}): {1}", success ? "ok" : "failed", text);
                    failed |= !success;
                    done = true;
                };
                serverInfo.PostAsync("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><getServerInfo/></soap:Body></soap:Envelope>");
            };
            downloads.Startup(ResourceManager.GetLocalPath());

            // Frames keep running until a callback sets done, so if neither the error nor the
            // response callback fires, the loop never ends.
            while (!done)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
            }
            return failed ? 1 : 0;
        }
    }
}
