/*
 * Sends HTTP GET requests with Unity's WWW inside coroutines, waits with an optional timeout,
 * parses the reply as JSON with SimpleJSON and hands a WWWJsonEventArgs to the caller's callback.
 * There are two kinds of request, a resource check and a server list. Each kind keeps its own
 * coroutine handle, and starting a new request of a kind stops the one still running. The resource
 * check also parses its reply into ResourceInfo. The version properties then choose between its
 * new and old releases, based on forceUpgrade and the client's script version.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

namespace VELNOTIX
{
	/// <summary>
	/// Holds two releases from the resource check, the new one and an old fallback, each with an
	/// upgrade URI plus a script version and an assets version. Every field starts at empty or
	/// zero.
	/// </summary>
	public class ResourceInfo
	{
		public string newUpgradeUri;
		public int newScriptVersion;
		public int newAssetsVersion;

		public string oldUpgradeUri;
		public int oldScriptVersion;
		public int oldAssetsVersion;

		public bool forceUpgrade;
		public bool isMaintenance;

		public ResourceInfo()
		{
			ResetInfo ();
		}
		public void ResetInfo()
		{
			newUpgradeUri = string.Empty;
			newScriptVersion = 0;
			newAssetsVersion = 0;

			oldUpgradeUri = string.Empty;
			oldScriptVersion = 0;
			oldAssetsVersion = 0;

			forceUpgrade = false;
			isMaintenance = false;
		}
	}

	public class ServerManager : VelnoTixSingleton<ServerManager>
	{
		private ResourceInfo m_resInfo;
		private JSONObject m_resResultJSONObject;
		private Coroutine m_lastCheckResourceCoroutine = null;
		private Coroutine m_lastServerListCoroutine = null;
		void Awake()
		{
			m_resInfo = new ResourceInfo();
		}

		/// <summary>
		/// Sends the client script version as a client_version header, or an empty string when it
		/// is unset. The loop yields before each check, so even a finished request costs one frame.
		/// Elapsed time adds up Time.deltaTime, which follows Time.timeScale, and a timeout of zero
		/// or less waits without limit.
		/// </summary>
		private IEnumerator BeginWWWRequest(System.Action<WWWJsonEventArgs> callback, System.Action resetCoroutineCallback, 
		string url, float timeout, System.Action<JSONNode> internalParseResult = null)
		{
			//设置版本?
			var Headers = new Dictionary<string, string>();
			string version = ConfigManager.Ins.scriptVersion;
			if(version == null)
			{
				version = string.Empty;
			}
			Headers["client_version"] = version;
			WWW www = new WWW(url, null, Headers);
			Debug.LogFormat("request www:{0}",url);
			string resultText = null;
			JSONNode resultNode = null;
			WWWJsonEventResultType resultEventType = WWWJsonEventResultType.Success;
			string resultErrorMsg = null;

			float waitDelta = 0;
			bool isDone = false;
			try 
			{
				while (true)
				{
					yield return null;
					isDone = www.isDone;
					waitDelta += Time.deltaTime;
					if (isDone == false && timeout > 0)
					{
						if (waitDelta >= timeout)
						{
							resultErrorMsg = "request timeout";
							resultEventType = WWWJsonEventResultType.NetError;
							Debug.LogWarningFormat("request timeout \"{0}\"", url);
							break;
						}
					}
					if (isDone)
					{
						break;
					}
				}
				// The handle-clearing callback runs before the user callback, so a new request
				// started from inside that callback is not cleared or stopped by this one.
				if (resetCoroutineCallback != null)
				{
					resetCoroutineCallback();
				}

				if(resultErrorMsg == null)
				{
					resultErrorMsg = www.error;
					if (string.IsNullOrEmpty(resultErrorMsg))
					{
						try
						{
							resultText = www.text;
							resultNode = JSON.Parse(resultText);
							if(internalParseResult != null)
							{
								internalParseResult(resultNode);
							}
						}
						catch (System.Exception e)
						{
							// The parser hook is told of the failure with null, which resets
							// ResourceInfo for the resource check. An exception thrown by the hook
							// itself also lands here.
							if(internalParseResult != null)
							{
								internalParseResult(null);
							}
							Debug.LogErrorFormat("failed parse \"{0}\"\n{1}", url, e);
							resultErrorMsg = "parse error";
							resultEventType = WWWJsonEventResultType.ParseError;
						}
					}
					else
					{
						Debug.LogWarningFormat("failed request \"{0}\"\n{1}", url, resultErrorMsg);
						resultEventType = WWWJsonEventResultType.NetError;
					}
				}
				WWWJsonEventArgs WWWJsonEvArgs = new WWWJsonEventArgs(resultEventType, resultErrorMsg, resultNode, resultText);
				if(callback != null)
				{
					// Exceptions from the callback are logged, so disposing the WWW in finally
					// still follows.
					try{
						callback(WWWJsonEvArgs);
					}catch(System.Exception e){
						Debug.LogError(e);
					}
				}
			}
			finally
			{
				if (www != null)
				{
					www.Dispose();
				}
			}
		}
		
		public ResourceInfo ResInfo {
			get {
				return m_resInfo;
			}
		}
		public JSONObject ResResultJSONObject{
			get {
				return m_resResultJSONObject;
			}
		}
		
		public bool IsValidRes{
			get{
				return m_resResultJSONObject != null;
			}
		}
		
		/// <summary>
		/// Returns the new release when an upgrade is forced or when the client's script version
		/// already equals the new one; otherwise it returns the old release. For example, with new
		/// 3.12 and old 2.5, a client on script 2 gets the old URI and a client on script 3 gets
		/// the new one. ScriptVersion and AssetsVersion make the same choice.
		/// </summary>
		public string UpgradeUri {
			get {
				if(m_resInfo.forceUpgrade)
				{
					return m_resInfo.newUpgradeUri;
				}
				else if(ConfigManager.Ins.ScriptVersionNum == m_resInfo.newScriptVersion)
				{
					return m_resInfo.newUpgradeUri;
				}
				else
				{
					return m_resInfo.oldUpgradeUri;
				}
			}
		}
		public int ScriptVersion {
			get {
				if(m_resInfo.forceUpgrade)
				{
					return m_resInfo.newScriptVersion;
				}
				else if(ConfigManager.Ins.ScriptVersionNum == m_resInfo.newScriptVersion)
				{
					return m_resInfo.newScriptVersion;
				}
				else
				{
					return m_resInfo.oldScriptVersion;
				}
			}
		}
		public int AssetsVersion {
			get {
				if(m_resInfo.forceUpgrade)
				{
					return m_resInfo.newAssetsVersion;
				}
				else if(ConfigManager.Ins.ScriptVersionNum == m_resInfo.newScriptVersion)
				{
					return m_resInfo.newAssetsVersion;
				}
				else
				{
					return m_resInfo.oldAssetsVersion;
				}
			}
		}
		
		public bool ForceUpgrade {
			get {
				return m_resInfo.forceUpgrade;
			}
		}
		
		public bool IsMaintenance {
			get {
				return m_resInfo.isMaintenance;
			}
		}
		
		#region check resource
		
		/// <summary>
		/// Without a custom URL, ConfigManager's resUrl is used, and a "{0}" in it is filled with
		/// the lowercased platform folder, such as "android". Earlier results are cleared before
		/// the request starts, so IsValidRes stays false until this reply parses.
		/// </summary>
		public void RequestCheckResource(System.Action<WWWJsonEventArgs> callback, string customURL = null, float timeout = 10f)
		{
			//查看字串"{0}" 替換
			string resourceURL = customURL;
			if (string.IsNullOrEmpty(resourceURL))
			{
				resourceURL = ConfigManager.Ins.resUrl;
				if(resourceURL.Contains("{0}"))
				{
					resourceURL = string.Format(resourceURL, ResourceManager.GetPlatformPath().ToLower());
				}
			}

			ResetResResultInfo();
			StopLastCheckResourceCorutine();
			m_lastCheckResourceCoroutine = StartCoroutine(BeginWWWRequest(callback, delegate{
				m_lastCheckResourceCoroutine = null;
			}, 
			                                          resourceURL, timeout, InternalParseResResult));
		}

		/// <summary>
		/// Reads "upgradeVersion" as "script.assets", so "3.12" gives script 3 and assets 12. A
		/// value without exactly one dot leaves both at their reset zeros, and a part that does not
		/// parse becomes 0 through TryParse. Without "oldUpgradeVersion", the old release copies
		/// the new one. An exception thrown here is caught by BeginWWWRequest, which reports a
		/// parse error and calls this method again with null.
		/// </summary>
		private void InternalParseResResult(JSONNode resultJson)
		{
			if (resultJson != null)
			{
				m_resResultJSONObject = resultJson.AsObject;
				string version = m_resResultJSONObject["upgradeVersion"];
				version = version.Trim();
				string[] versions = version.Split('.');
				if (versions.Length == 2)
				{
					int.TryParse(versions[0], out m_resInfo.newScriptVersion);
					int.TryParse(versions[1], out m_resInfo.newAssetsVersion);
				}
				m_resInfo.newUpgradeUri = m_resResultJSONObject["upgradeUri"];

				version = m_resResultJSONObject["oldUpgradeVersion"];
				if (version != null)
				{
					versions = version.Trim().Split('.');
				}
				if (version != null && versions.Length == 2)
				{
					int.TryParse(versions[0], out m_resInfo.oldScriptVersion);
					int.TryParse(versions[1], out m_resInfo.oldAssetsVersion);
					m_resInfo.oldUpgradeUri = m_resResultJSONObject["oldUpgradeUri"];
				}
				else
				{
					m_resInfo.oldScriptVersion = m_resInfo.newScriptVersion;
					m_resInfo.oldAssetsVersion = m_resInfo.newAssetsVersion;
					m_resInfo.oldUpgradeUri = m_resInfo.newUpgradeUri;
				}
					
				m_resInfo.forceUpgrade = m_resResultJSONObject["forceUpgrade"];
				m_resInfo.isMaintenance=  m_resResultJSONObject["isMaintenance"];
			}
			else
			{
				ResetResResultInfo();
			}
		}

		/// <summary>
		/// Stopping a coroutine skips its handle-clearing callback, so the handle is nulled here
		/// directly.
		/// </summary>
		public void StopLastCheckResourceCorutine()
		{
			if(m_lastCheckResourceCoroutine != null)
			{
				StopCoroutine(m_lastCheckResourceCoroutine);
				m_lastCheckResourceCoroutine = null;
			}
		}
		
		public void ResetResResultInfo()
		{
			m_resInfo.ResetInfo();
			m_resResultJSONObject = null;
		}
		
		#endregion
		
		#region request svr list
		public void RequestServerList(System.Action<WWWJsonEventArgs> callback, string myIP = null, string customURL = null, float timeout = 10)
		{
			string serverListURL = customURL;
			if (string.IsNullOrEmpty(serverListURL))
			{
				serverListURL = ConfigManager.Ins.srvUrl;
			}
			
			if (!string.IsNullOrEmpty(myIP))
			{
				// The value is appended as a query string, so the base URL gets "?ip=" followed by
				// the given value.
				serverListURL = serverListURL + "?ip=" + myIP;
			}
			
			StopLastServerListCoroutine();
			m_lastServerListCoroutine = StartCoroutine(BeginWWWRequest(callback, delegate{
				m_lastServerListCoroutine = null;
			}, serverListURL, timeout));
		}
		
		public void StopLastServerListCoroutine()
		{
			if(m_lastServerListCoroutine != null)
			{
				StopCoroutine(m_lastServerListCoroutine);
				m_lastServerListCoroutine = null;
			}
		}
		#endregion
	}

	/// <summary>
	/// Result of one request. Success is true only for WWWJsonEventResultType.Success. After a
	/// timeout or network error, ResultNode and Text are null and ErrorMsg holds the message. After
	/// a parse error, Text still holds the raw reply if it was read.
	/// </summary>
	public class WWWJsonEventArgs
	{
		WWWJsonEventResultType m_resultType;
		string m_text;
		string m_errorMsg;
		JSONNode m_resultNode;

		public WWWJsonEventResultType ErrorType
		{
			get{
				return m_resultType;
			}
		}

		public bool Success
		{
			get{
				return m_resultType == WWWJsonEventResultType.Success;
			}
		}

		public string ErrorMsg
		{
			get{
				return m_errorMsg;
			}
		}

		public string Text
		{
			get{
				return m_text;
			}
		}

		public JSONNode ResultNode
		{
			get{
				return m_resultNode;
			}
		}
		
		public WWWJsonEventArgs()
		{
			
		}
		public WWWJsonEventArgs(WWWJsonEventResultType errorType, string errorMsg, JSONNode resultNode, string text)
		{
			m_resultType = errorType;
			m_errorMsg = errorMsg;
			m_resultNode = resultNode;
			m_text = text;
		}
	}

}
