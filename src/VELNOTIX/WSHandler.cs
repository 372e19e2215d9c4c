/*
 * Sends a SOAP-style POST through Unity's WWW from a coroutine run on WebServiceManager.Ins, with
 * a timeout per attempt and a bounded number of retries. The reply body goes to a
 * SoapResultHandler, whose callback raises OnResponse with true and the return text. After the
 * last failed attempt, OnResponse is raised with false and the error. Starting a new post or
 * calling Clear stops the previous coroutine, so a handler has at most one request running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VELNOTIX
{
    public class WSHandler 
    {
    	public const string DEFAULT_SOAP_CONTENT_TYPE = "text/xml;charset=UTF-8";
    	
        public event System.Action<bool, string> OnResponse;

        protected string m_url;
        public string URL
        {
            get
            {
                return m_url;
            }
        }

        protected SmallXmlParser.IContentHandler m_resultHandler;
        

        protected byte[] m_data;
        protected float m_timeOut;

        protected int m_maxTryCount;

        /// <summary>
        /// Handle of the running attempt, kept so that PostAsync and Clear can stop it before it
        /// reports.
        /// </summary>
        private Coroutine m_lastPostCoroutine;

        protected string m_contentType = DEFAULT_SOAP_CONTENT_TYPE;

        public WSHandler(string url)
        {
            m_url = url;
            m_resultHandler = new SoapResultHandler((result) =>
            {
                CallOnResonse(true, result);
            });
        }

        private void CallOnResonse(bool success, string result)
        {
            if (OnResponse != null)
                OnResponse(success, result);
        }

        //发送post请求
        public void PostAsync(string postData, float timeout = 5f, int maxTryCount = 3, string contentType = DEFAULT_SOAP_CONTENT_TYPE)
        {
			// Null or empty postData leaves m_data null, which also leaves out the Content-Length
			// header.
			if(!string.IsNullOrEmpty(postData))
				m_data = Encoding.UTF8.GetBytes(postData);
			else 
				m_data = null;
			
			m_contentType = contentType;
			
            m_timeOut = timeout;
            m_maxTryCount = maxTryCount;
            // Stopping first keeps an earlier request that is still running from retrying or
            // reporting with the new request's settings.
            StopLastPostCoroutine();
            StartSendPostRequest(0);
        }
        
        //清楚
        public void Clear()
        {
            m_timeOut = 0;
            m_data = null;
            // Clearing OnResponse removes all subscribers, so a handler reused after Clear needs
            // them added again.
            OnResponse = null;
            StopLastPostCoroutine();
        }

        protected void StopLastPostCoroutine()
        {
            if (m_lastPostCoroutine != null)
            {
                WebServiceManager.Ins.StopCoroutine(m_lastPostCoroutine);
                m_lastPostCoroutine = null;
            }
        }


        protected void StartSendPostRequest(int curTryCount)
        {
            m_lastPostCoroutine = WebServiceManager.Ins.StartCoroutine(SendPostRequest(curTryCount));
        }

        protected IEnumerator SendPostRequest(int curTryCount)
        {
            // Attempts are counted from 1. With maxTryCount 3, failures of attempts 1 and 2 lead
            // to a retry and the third failure reports false; with maxTryCount 1 or less there is
            // no retry.
            curTryCount++;
            //默认
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = m_contentType;
            if (m_data != null)
            {
                headers["Content-Length"] = m_data.Length.ToString();
            }

            string error = null;
            using (WWW www = new WWW(m_url, m_data, headers))
            {
                float curTime = 0;
                bool timeout = false;
                while (!www.isDone)
                {
                    yield return null;

                    // A timeout of zero or less waits for WWW without limit. The check runs only
                    // after a frame has passed, and unscaled time keeps it counting while
                    // timeScale is 0.
                    if (m_timeOut > 0)
                    {
                        curTime += Time.unscaledDeltaTime;

                        if (curTime >= m_timeOut)
                        {
                            timeout = true;
                            break;
                        }
                    }
                }

                if (timeout)
                {
                    Debug.LogError("request ws error:timeout");
                    error = "timeout";
                }
                else if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("request ws error:" + www.error);
                    error = www.error;
                }
                else
                {
                    using (StringReader sr = new StringReader(www.text))
                    {
                        var parser = new SmallXmlParser();
                        try
                        {
                            // A successful reply reaches OnResponse through the SoapResultHandler
                            // callback, not through the code below.
                            parser.Parse(sr, m_resultHandler);
                        }
                        catch (System.Exception e)
                        {
                            // A parse exception counts as a failed attempt and is retried the same
                            // way as a network error.
                            error = "parse ws error:" + e;
                            Debug.LogError(error);
                        }
                    }
                }
            }

            // This is cleared before a retry starts because StartSendPostRequest stores the new
            // handle here, and clearing it afterwards would lose that handle.
            m_lastPostCoroutine = null;

            if (!string.IsNullOrEmpty(error))
            {
                if (curTryCount < m_maxTryCount)
                {
                    StartSendPostRequest(curTryCount);
                }
                else
                {
                    CallOnResonse(false, error);
                }
            }
            yield break;
        }

    }
}
