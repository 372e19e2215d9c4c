/*
 * Brings the local resource folder up to date with a remote or bundled manifest, and reports
 * progress through public callbacks. Startup can first ask a check server for the download root.
 * DownloadManifest then reads the saved local Manifest.txt, decides whether the copy in streaming
 * assets is newer, fetches the chosen manifest and queues each entry CheckResFile flags.
 * DownLoadQueue fetches queued files one by one through DownLoadCoroutine, appending each verified
 * entry to the local manifest, and rewrites it fully only when no file failed. A pass that read
 * from streaming assets ends by clearing that flag and calling Startup again, so a remote pass
 * follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
namespace VELNOTIX
{
    public class DownloadManager : VelnoTixSingleton<DownloadManager>
    {
        /// <summary>
        /// Reserved manifest keys: these entries carry version data rather than files, so the
        /// compare loop and DeleteObsoleteRes skip them. The assetsversion Size serves as the
        /// resource version number and the scriptversion MD5 as the app script version.
        /// </summary>
        public const string AssetsVersionKey = "assetsversion";
        public const string ScriptVersionKey = "scriptversion";
        /// <summary>
        /// Folder inside streaming assets holding the bundled Manifest.txt and its files; used as
        /// the root for the manifest and every file whenever m_downloadFromLocal is set.
        /// </summary>
        private string m_localDownloadPath = Application.streamingAssetsPath + "/Assets/";
        private const float DownloadCheckTimeInterval = 0.5f;
        /// <summary>
        /// Also the per-file attempt limit in DownLoadCoroutine.
        /// </summary>
        private const int MaxManifestErrorCount = 3;
        private string m_customCheckResPath;
        private bool m_needCheckResPath = false;
        /// <summary>
        /// Entries that differ from the saved manifest; filled by DownloadManifest and drained by
        /// DownLoadQueue. It holds the same ResInfo objects that sit in newManifest.resMap.
        /// </summary>
        private Queue<ResInfo> m_preDownLoadQueue = new Queue<ResInfo>();
        /// <summary>
        /// URLs of files that failed every attempt in the current pass; a non-empty list blocks the
        /// final manifest rewrite and triggers the re-download prompt.
        /// </summary>
        private List<string> m_errorResList = new List<string>();
        private string m_netPath;
        private string m_localPath;
        private string m_localManifestPath;
        /// <summary>
        /// Set in DownloadManifest when streaming assets hold a newer or unversioned manifest;
        /// cleared at the end of DownLoadQueue before the follow-up Startup.
        /// </summary>
        private bool m_downloadFromLocal;
        /// <summary>
        /// The standby URL is used only when asked for and configured, otherwise resUrl. A {0}
        /// placeholder is filled with the lower-cased result of ResourceManager.GetPlatformPath().
        /// </summary>
        public static string GetConfigResUrl(bool isStandby)
        {
            //相同应用名，相同发布渠道
            string url;
            if (isStandby && !String.IsNullOrEmpty(ConfigManager.Ins.resUrlStandby))
            {
                url = ConfigManager.Ins.resUrlStandby;
            }
            else
            {
                url = ConfigManager.Ins.resUrl;
            }

            if (url.Contains("{0}"))
            {
                url = string.Format(url, ResourceManager.GetPlatformPath().ToLower());
            }

            return url;
        }
        //进度回调  总字节,已下载字节
        public System.Action<int, int, float> totalProgressCallback;
        //文件下载进度回调 0-1,资源信息
        public System.Action<float, ResInfo> fileProgressCallback;
        //文件下载完成回调 资源信息
        public System.Action<ResInfo> fileFinishCallback;
        //更新完成回调
        public System.Action<GameObject> finishCallback;
        //错误回调
        public System.Action<string, string, Action> errorCallback;
        //显示重要消息回调 1:强制更新，重定向下载地址
        public System.Action<int, Action, string> setUITypeCallback;

        /// <summary>
        /// Defaults to asking the check server; SetNeedCheckResPath must run after Awake and before
        /// Startup to skip that step.
        /// </summary>
        protected virtual void Awake()
        {           
            this.m_needCheckResPath = true;
        }        
        public void SetCustomCheckResUrl(string checkResPath)
        {
           m_customCheckResPath = checkResPath;
        }
        /// <summary>
        /// 设置是否需要检查资源路径 以及 内部测试时手动设置资源路径
        /// </summary>
        /// <param name="needCheckResPath"></param>
        /// <param name="customNetPath"></param>
        public void SetNeedCheckResPath(bool needCheckResPath, string customNetPath)
        {
            this.m_needCheckResPath = needCheckResPath;
            // The custom path only matters when needCheckResPath is false, because
            // StartRequestCheckResource clears m_netPath and replaces it with the server's answer.
            this.m_netPath = customNetPath;            
        }

        /// <summary>
        /// Entry point and retry target. It cancels a pending delayed retry so two runs are not
        /// queued. sLocalPath must end with a separator because file names are appended to it
        /// directly.
        /// </summary>
        public void Startup(string sLocalPath, bool affirmDownload = true)
        {
            StopLastWaitRetryStartup();

            this.m_localPath = sLocalPath;

            //本地Manifest文件路径
            this.m_localManifestPath = this.m_localPath + "Manifest.txt";
            if (m_needCheckResPath)
            {
                StartRequestCheckResource(affirmDownload);
            }
            else
            {
                StartCoroutine(DownloadManifest(affirmDownload));
            }
        }
        /// <summary>
        /// Resolves the download root from the check server, with a custom check URL taking
        /// priority over config. On failure it recurses once with isStandbyUrl true when a standby
        /// URL exists; a second failure, or no standby, goes to ShowIndexError.
        /// </summary>
        private void StartRequestCheckResource(bool affirmDownload, bool isStandbyUrl = false)
        {
            this.m_netPath = string.Empty;
            string checkResUrl;
            if (!String.IsNullOrEmpty(m_customCheckResPath))
            {
                checkResUrl = m_customCheckResPath;
            }
            else
            {
                checkResUrl = GetConfigResUrl(isStandbyUrl);
            }
            ServerManager.Ins.RequestCheckResource((args) =>
            {
                if (args.Success)
                {
                    UnityEngine.Debug.Log("check res success :" + args.Text);
                    // The server's upgrade URI becomes the root for Manifest.txt and every file
                    // URL in this pass.
                    m_netPath = ServerManager.Ins.UpgradeUri;


                    TryReplaceNetPathHttpsToHttp();

                    StartCoroutine(DownloadManifest(affirmDownload));
                }
                else
                {
                    //如果备用检查服务器不为空，则请求备用服务器
                    if (!isStandbyUrl && !String.IsNullOrEmpty(ConfigManager.Ins.resUrlStandby))
                    {
                        StartRequestCheckResource(affirmDownload, true);
                    }
                    else
                    {
                        //如果确认是Index请求失败，直接弹框提示
                        ShowIndexError(affirmDownload);
                    }
                }
            }, checkResUrl, 10f);
        }

        /// <summary>
        /// Offers a retry through errorCallback; the retry action restarts Startup after 3 seconds.
        /// Without an errorCallback nothing is shown and no retry is scheduled.
        /// </summary>
        private void ShowIndexError(bool affirmDownload)
        {
            if (null != errorCallback)
            {
                errorCallback(LanguageManager.Ins.GetString("UIVELNOTIX_Resouce_Order_Download_Failed"), null, () =>
                {
                    // Cancelling an earlier waiting retry means repeated clicks leave only one
                    // pending.
                    StopLastWaitRetryStartup();

                    m_lastIndexRetryCoroutine = StartCoroutine(WaitToRetryStartup(affirmDownload));
                });
            }
        }



        /// <summary>
        /// Handle of the pending delayed retry; nulled when it fires or is cancelled.
        /// </summary>
        Coroutine m_lastIndexRetryCoroutine;

        IEnumerator WaitToRetryStartup(bool affirmDownload)
        {
            yield return new WaitForSeconds(3);

            this.m_lastIndexRetryCoroutine = null;

            Startup(this.m_localPath, affirmDownload);
        }

        private void StopLastWaitRetryStartup()
        {
            if (null != m_lastIndexRetryCoroutine)
            {
                StopCoroutine(m_lastIndexRetryCoroutine);

                this.m_lastIndexRetryCoroutine = null;
            }
        }

        /// <summary>
        /// newManifest is the manifest fetched in this pass. oldManifest is what was saved locally,
        /// and the entries left in it after the compare loop are the ones DeleteObsoleteRes removes
        /// from disk.
        /// </summary>
        private SEManifest newManifest;
        private SEManifest oldManifest;

        public SEManifest GetCALDALINManifest()
        {
            return newManifest;
        }

        /// <summary>
        /// Counts failed manifest fetches over this object's life. Only a count of 0 allows the
        /// immediate SSL retry, and a count of MaxManifestErrorCount or more takes the
        /// scheme-downgrade branch.
        /// </summary>
        private int manifestErrorCount;
        private bool forceUseHttp;

        /// <summary>
        /// When forceUseHttp is set, this rewrites the root's scheme from https to http. It is
        /// called after the check server answers and after SSL or repeated manifest failures.
        /// </summary>
        private void TryReplaceNetPathHttpsToHttp()
        {
            if (forceUseHttp && m_netPath != null)
            {
                m_netPath = m_netPath.Replace("https://", "http://");
            }
        }

        private IEnumerator DownloadManifest(bool affirmDownload = true)
        {
            Debug.Log("Download:[" + this.m_localPath + "]");

            // Counters and queues are reset because each Startup begins a fresh pass.
            this.bytesToDownload = 0;
            this.bytesDownloaded = 0;
            this.lastSpeedCheckTime = 0f;
            this.bytesDownloadedLastSpeedCheck = 0;
            this.currentDownloadSpeed = 0f;
            this.m_errorResList.Clear();
            this.m_preDownLoadQueue.Clear();

            //先加载本地控制文件，仅保存在本地文件
            this.oldManifest = new SEManifest();
            // A missing local manifest leaves oldManifest empty, so every entry gets check result
            // 1 and is queued.
            if (HasFile(this.m_localManifestPath))
            {
                oldManifest.LoadFromFile(this.m_localManifestPath);
            }

            string murl = new Uri(m_localDownloadPath + "Manifest.txt").AbsoluteUri;
            using (WWW mwww = new WWW(murl))
            {
                //加载本地文件列表
                yield return mwww;
                while (!mwww.isDone) yield return null;
                if (mwww.error == null)
                {
                    Debug.Log("存在本地Manifest.txt资源");
                    SEManifest smm = new SEManifest();
                    if (smm.LoadFromBytes(mwww.bytes))
                    {
                        // Streaming assets win when their assetsversion Size is larger, e.g. saved
                        // 3 against bundled 5. They also win if either side lacks the key.
                        if (smm.resMap.ContainsKey(AssetsVersionKey) && oldManifest.resMap.ContainsKey(AssetsVersionKey))
                        {
                            ResInfo resAssets = oldManifest.resMap[AssetsVersionKey];
                            ResInfo resNewAssets = smm.resMap[AssetsVersionKey];
                            if (resAssets.Size < resNewAssets.Size)
                            {
                                m_downloadFromLocal = true;
                            }
                        }
                        else
                        {
                            m_downloadFromLocal = true;
                        }
                    }
                }
            }


            string path = this.m_downloadFromLocal ? this.m_localDownloadPath : this.m_netPath;

            string url = new Uri(path + "Manifest.txt").AbsoluteUri;



            using (WWW www = new WWW(url))
            {
                Debug.Log("Downloading " + url);
                while (!www.isDone)
                {
                    yield return null;
                }

                if (www.error != null)
                {
                    Debug.LogWarning("资源清单下载失败:" + www.error);




                    // On the first failure, an SSL error retries Startup at once. Later SSL
                    // failures, any failure once the count reaches 3, and all other errors go to
                    // ShowIndexError.
                    if (manifestErrorCount >= MaxManifestErrorCount || www.error.Contains("SSLHandshakeException")
                        || www.error.Contains("SSLException")
                        || www.error.Contains("SSLProtocolException")
                        || www.error.Contains("SSLKeyException")
                        || www.error.Contains("SSLPeerUnverifiedException"))
                    {
                        TryReplaceNetPathHttpsToHttp();

                        if (manifestErrorCount == 0)
                        {
                            //只立即重试一次请求索引文件，协议不变
                            Startup(this.m_localPath, affirmDownload);

                        }
                        else
                        {
                            ShowIndexError(affirmDownload);
                        }

                    }
                    else
                    {
                        ShowIndexError(affirmDownload);
                    }

                    manifestErrorCount++;
                }
                else
                {
                    this.newManifest = new SEManifest();
                    if (!this.newManifest.LoadFromBytes(www.bytes))
                    {
                        Debug.LogError("资源清单解析失败,获取到的内容为:\n" + www.text);

                        ShowIndexError(affirmDownload);



                    }
                    else
                    {
                        //判断是否需要强制大版本更新
                        bool needUpdateByChannel = false;
                        // A forced update is raised only for a remote manifest whose scriptversion
                        // MD5 differs from the configured one. Then no file is queued and the pass
                        // stops at the type 1 prompt.
                        if (!String.IsNullOrEmpty(ConfigManager.Ins.scriptVersion))
                        {
                            if (this.newManifest.resMap.ContainsKey(ScriptVersionKey) && !this.newManifest.resMap[ScriptVersionKey].MD5.Equals(ConfigManager.Ins.scriptVersion) && !m_downloadFromLocal)
                            {
                                Debug.Log("Need Update Big Version!!!");
                                needUpdateByChannel = true;

                                if (this.setUITypeCallback != null)
                                {
                                    this.setUITypeCallback(1, () =>
                                    {
                                        Application.OpenURL(ConfigManager.Ins.updateUrl);
                                    }, "");
                                }
                            }
                        }
                        if (!needUpdateByChannel)
                        {
                            //更新资源版本号
                            foreach (KeyValuePair<string, ResInfo> item in this.newManifest.resMap)
                            {
                                if (!item.Key.Equals(ScriptVersionKey) && !item.Key.Equals(AssetsVersionKey))
                                {
                                    // Taking the match out of oldManifest leaves it holding only
                                    // entries absent from the new manifest.
                                    ResInfo oldInfo = this.oldManifest.GetResInfoAndRemove(item.Key);
                                    ResInfo newInfo = item.Value;
                                    // Any non-zero reason queues the file, and its Size is added
                                    // to the total used for progress and the size prompt.
                                    int checkResult = this.CheckResFile(oldInfo, newInfo);
                                    if (checkResult != 0)
                                    {
                                        this.m_preDownLoadQueue.Enqueue(newInfo);
                                        this.bytesToDownload += newInfo.Size;
                                    }
                                }
                                else if (item.Key.Equals(AssetsVersionKey))
                                {
                                    // The app's resource version becomes the new assetsversion
                                    // Size before any file has arrived.
                                    ConfigManager.Ins.assetsVersion = item.Value.Size.ToString();
                                }
                            }
                            if (this.m_preDownLoadQueue.Count > 0)
                            {
                                //需要下载
                                if (this.m_downloadFromLocal)
                                {
                                    //如果以本地包为下载来源
                                    Debug.Log("从本地解压：" + m_preDownLoadQueue.Count);



                                    // Type 4 announces extraction from the bundled copy; no
                                    // confirmation is asked.
                                    if (this.setUITypeCallback != null)
                                    {
                                        this.setUITypeCallback(4, null, null);
                                    }

                                    StartDeleteObsoleteAndDownloadNew();
                                }
                                else
                                {
                                    //如果以远程Manifest为下载来源
                                    Debug.Log("从远程下载：" + m_preDownLoadQueue.Count);
                                    if (affirmDownload)
                                    {
                                        if (this.setUITypeCallback != null)
                                        {
                                            // Type 2 asks the user to confirm, passing the total
                                            // in MB with two decimals, e.g. 5,242,880 bytes gives
                                            // 5.00. The download starts only from that action.
                                            this.setUITypeCallback(2, () =>
                                            {
                                                //如果以远程Manifest为下载来源
                                                StartDeleteObsoleteAndDownloadNew();
                                            }, (this.bytesToDownload / 1024f / 1024f).ToString("f2"));

                                        }
                                    }
                                    else
                                    {
                                        StartDeleteObsoleteAndDownloadNew();
                                    }


                                }

                            }
                            else
                            {
                                // Even with nothing to fetch, DownLoadQueue runs so the version
                                // record and the finish or follow-up logic still happen.
                                DownloadAll();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletion comes first: it removes files of entries that are only in the old manifest
        /// before new files are written.
        /// </summary>
        private void StartDeleteObsoleteAndDownloadNew()
        {
            DeleteObsoleteRes();
            DownloadAll();
        }

        /// <summary>
        /// 删除过时的文件
        /// </summary>
        private void DeleteObsoleteRes()
        {
            foreach (KeyValuePair<string, ResInfo> item in this.oldManifest.resMap)
            {
                if (!item.Key.Equals(ScriptVersionKey) && !item.Key.Equals(AssetsVersionKey))
                {
                    if (File.Exists(this.m_localPath + item.Value.URL))
                    {
                        File.Delete(this.m_localPath + item.Value.URL);
                    }
                }
            }
        }

        public bool HasFile(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// 检查资源是否需要下载
        /// </summary>
        /// <param name="oldInfo">旧的资源信息，如果为null，则说明该资源之前不存在</param>
        /// <param name="newInfo">新的资源信息</param>
        /// <returns>
        /// 0-不需要下载;
        /// 1-旧文件不存在;
        /// 10-本地不存在;
        /// 3-md5不一致;
        /// 4-文件地址不一致;
        /// 5-文件名不一致;
        /// </returns>
        public int CheckResFile(ResInfo oldInfo, ResInfo newInfo)
        {
            // Checks run in order and the first mismatch decides, e.g. an entry whose file is gone
            // returns 10 even when its MD5 is unchanged.
            if (oldInfo == null)
            {
                return 1;
            }
            if (!HasFile(this.m_localPath + oldInfo.URL))
            {
                return 10;
            }
            if (oldInfo.MD5 != newInfo.MD5)
            {
                return 3;
            }
            if (oldInfo.URL != newInfo.URL)
            {
                return 4;
            }
            if (oldInfo.Name != newInfo.Name)
            {
                return 5;
            }
            return 0;
        }

        /// <summary>
        /// 下载器
        /// </summary>
        private void DownloadAll()
        {
            // StopAllCoroutines also cancels a waiting delayed retry, so it cannot restart a pass
            // that is already downloading.
            StopAllCoroutines();
            StartCoroutine(this.DownLoadQueue());
        }

        /// <summary>
        /// 下载队列
        /// </summary>
        /// <returns></returns>
        private IEnumerator DownLoadQueue()
        {
            // The old assetsversion entry, or a Size 0 placeholder when none was saved, stays in
            // the manifest until all downloads succeed.
            ResInfo resAssets = null;
            if (!this.oldManifest.resMap.TryGetValue(AssetsVersionKey, out resAssets) || resAssets == null)
            {
                resAssets = new ResInfo();
                resAssets.Name = AssetsVersionKey;
                resAssets.URL = AssetsVersionKey;
                resAssets.MD5 = "0";
                resAssets.Size = 0;
            }

            if (this.m_preDownLoadQueue.Count > 0)
            {
                //如果需要下载资源

                //保存旧的资源版本号，并立即保存新的LZCManifest.txt文件，以免下载期间进程被结束，无法更新本地版本资源
                this.CheckFileDirOrCreate(this.m_localManifestPath);
                // FileMode.Create truncates the file. It is rebuilt with the old version line,
                // then every unqueued new entry, then one line per file as each succeeds, so an
                // interrupted run lists only entries whose files are on disk.
                using (FileStream localWriter = new FileStream(this.m_localManifestPath, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    this.WriteResInfoToFile(resAssets, localWriter);
                    foreach (var item in this.newManifest.resMap)
                    {
                        // Contains finds queued items because the queue holds the same ResInfo
                        // objects stored in newManifest.resMap.
                        if (!this.m_preDownLoadQueue.Contains(item.Value) && !item.Key.Equals(AssetsVersionKey))
                        {
                            this.WriteResInfoToFile(item.Value, localWriter);
                        }
                    }


                    TryUpdateSpeedAndProgress();

                    //下载
                    while (this.m_preDownLoadQueue.Count > 0)
                    {
                        ResInfo ri = this.m_preDownLoadQueue.Dequeue();
                        Debug.Log("Start downloading " + ri.URL);
                        yield return StartCoroutine(this.DownLoadCoroutine(ri, localWriter));
                    }
                    localWriter.Flush();
                }

                // WriteAllNewResInfo runs after the using block has closed localWriter, because it
                // reopens the same path.
                if (this.m_errorResList.Count == 0)
                {
                    //只有在资源都下载成功的情况下才写入这个记录
                    this.WriteAllNewResInfo();
                }

            }
            else
            {
                ResInfo resNewAssets = null;
                this.newManifest.resMap.TryGetValue(AssetsVersionKey, out resNewAssets);
                // With no files to fetch, a higher version still gets recorded, e.g. saved Size 7
                // and new Size 8 rewrites the manifest; equal or lower values leave it untouched.
                if (resNewAssets != null && resNewAssets.Size > resAssets.Size)
                {
                    this.CheckFileDirOrCreate(this.m_localManifestPath);
                    this.WriteAllNewResInfo();
                }
            }
            GC.Collect();
            if (this.m_downloadFromLocal)
            {
                //本地完成后再从服务器下一次
                this.m_downloadFromLocal = false;
                this.Startup(this.m_localPath);
            }
            else
            {
                if (m_errorResList.Count > 0)
                {
                    if (null != errorCallback)
                    {
                        errorCallback(LanguageManager.Ins.GetString("UIVELNOTIX_Resouce_ReDownload", m_errorResList[0], m_errorResList.Count), LanguageManager.Ins.GetString("UIVELNOTIX_Download"), () =>
                        {
                            // The retry passes affirmDownload false, so it skips the size prompt.
                            Startup(m_localPath, false);
                        });
                    }
                }
                else
                {
                    if (null != this.finishCallback)
                    {
                        this.finishCallback(this.gameObject);
                    }
                }

            }
        }

        private void CheckFileDirOrCreate(string filePath)
        {
            // The path must contain '/' or '\'; with none, LastIndexOfAny returns -1 and Substring
            // throws.
            string directory = filePath.Substring(0, filePath.LastIndexOfAny(new char[] { '/', '\\' }));
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        private void Save(string path, byte[] data)
        {
            this.CheckFileDirOrCreate(path);
            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                fileStream.Write(data, 0, data.Length);
                fileStream.Flush();
            }
        }

        /// <summary>
        /// Overwrites the local manifest with every new entry, both version keys included. Each
        /// line uses the same tab-separated Name, URL, MD5, Size format that WriteResInfoToFile
        /// appends.
        /// </summary>
        private void WriteAllNewResInfo()
        {
            StringBuilder mfInfo = new StringBuilder();
            foreach (ResInfo info in this.newManifest.resMap.Values)
            {
                mfInfo.Append(info.Name); mfInfo.Append('\t');
                mfInfo.Append(info.URL); mfInfo.Append('\t');
                mfInfo.Append(info.MD5); mfInfo.Append('\t');
                mfInfo.Append(info.Size);
                mfInfo.Append("\r\n");
            }
            File.WriteAllBytes(this.m_localManifestPath, Encoding.UTF8.GetBytes(mfInfo.ToString()));
        }

        /// <summary>
        /// Fetches one file with up to MaxManifestErrorCount (3) attempts, reporting estimated
        /// progress each frame. A response counts only if its target path stays under m_localPath
        /// and its bytes hash to the manifest MD5; it is then saved, counted and appended to the
        /// open manifest stream. After three failures the URL joins m_errorResList, and
        /// errorCallback gets no retry action.
        /// </summary>
        private IEnumerator DownLoadCoroutine(ResInfo ri, FileStream fs)
        {
            string rootUrl = this.m_downloadFromLocal ? this.m_localDownloadPath : this.m_netPath;
            string url = new Uri(rootUrl + ri.URL).AbsoluteUri;

            int retry = 0;

            string error = null;


            while (retry < MaxManifestErrorCount)
            {
                using (WWW www = new WWW(url))
                {
                    do
                    {
                        yield return null;
                        // In-flight bytes are estimated as progress times the manifest Size, e.g.
                        // 0.25 of a 400,000-byte file adds 100,000.
                        this.TryUpdateSpeedAndProgress((int)(www.progress * ri.Size));
                        if (null != this.fileProgressCallback)
                        {
                            this.fileProgressCallback(www.progress, ri);
                        }
                    }
                    while (!www.isDone);

                    error = www.error;
                    // Only a file that stays inside the local folder and has the manifest's MD5 is saved.
                    if (String.IsNullOrEmpty(error) && !Path.GetFullPath(this.m_localPath + ri.URL).StartsWith(Path.GetFullPath(this.m_localPath), StringComparison.Ordinal))
                    {
                        error = "path outside the local folder";
                    }
                    else if (String.IsNullOrEmpty(error) && !String.Equals(BitConverter.ToString(MD5.Create().ComputeHash(www.bytes)).Replace("-", ""), ri.MD5, StringComparison.OrdinalIgnoreCase))
                    {
                        error = "MD5 differs from the manifest";
                    }

                    if (!String.IsNullOrEmpty(error))
                    {
                        retry++;

                        Debug.LogWarningFormat("资源'{0}'第{1}次下载失败:\n{2}", ri.URL, retry, error);
                    }
                    else
                    {
                        this.Save(this.m_localPath + ri.URL, www.bytes);
                        // The manifest Size is counted rather than the received length, which
                        // keeps the total in line with bytesToDownload.
                        this.bytesDownloaded += ri.Size;

                        this.WriteResInfoToFile(ri, fs);
                        if (null != this.fileFinishCallback)
                        {
                            this.fileFinishCallback(ri);
                        }
                        yield break;
                    }

                }
            }

            if (!String.IsNullOrEmpty(error))
            {
                Debug.LogErrorFormat("资源'{0}'下载失败:\n{2}", ri.URL, retry, error);
                this.m_errorResList.Add(ri.URL);

                if (null != errorCallback)
                {
                    errorCallback(LanguageManager.Ins.GetString("UIVELNOTIX_Resouce_Download_Failed") + "\n" + ri.URL, null, null);
                }
            }
        }

        /// <summary>
        /// Appends one tab-separated line to a manifest stream that is already open for writing.
        /// </summary>
        private void WriteResInfoToFile(ResInfo info, FileStream fs)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(info.Name + "\t" + info.URL + "\t" + info.MD5 + "\t" + info.Size + "\r\n");
            fs.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 下载字节数
        /// </summary>
        private int bytesDownloaded = 0;

        /// <summary>
        /// 需要下载的字节数
        /// </summary>
        private int bytesToDownload = 0;

        /// <summary>
        /// Time of the last speed sample; reset to 0 by DownloadManifest, so the first sample fires
        /// once Time.time reaches 0.5.
        /// </summary>
        private float lastSpeedCheckTime = 0f;

        /// <summary>
        /// Byte total, including the in-flight estimate, at the last speed sample.
        /// </summary>
        private int bytesDownloadedLastSpeedCheck = 0;

        /// <summary>
        /// Smoothed download speed in KB/s.
        /// </summary>
        private float currentDownloadSpeed = 0f;

        /// <summary>
        ///  统计下载信息
        /// </summary>
        private void TryUpdateSpeedAndProgress(int wwwBytes = 0)
        {
            float time = Time.time;
            float speedCheckInterval = time - this.lastSpeedCheckTime;
            if (speedCheckInterval >= DownloadCheckTimeInterval)
            {
                int bytesLoaded = this.bytesDownloaded;
                if (speedCheckInterval > 0f)
                {
                    //计算网速
                    this.lastSpeedCheckTime = time;

                    bytesLoaded = this.bytesDownloaded + wwwBytes;
                    int bytesSpeedCheck = bytesLoaded - this.bytesDownloadedLastSpeedCheck;

                    float downloadSpeed = Mathf.Max(0, bytesSpeedCheck / speedCheckInterval / 1024f);
                    this.currentDownloadSpeed = Mathf.Lerp(this.currentDownloadSpeed, downloadSpeed, 0.5f);
                    this.bytesDownloadedLastSpeedCheck = bytesLoaded;
                }
                if (null != this.totalProgressCallback && this.bytesToDownload != 0)
                {
                    //触发回调
                    this.totalProgressCallback(bytesLoaded, this.bytesToDownload, this.currentDownloadSpeed);
                }
            }
        }
    }
}
