// Stand-in for the Unity engine's UnityWebRequest, WWWForm and DownloadHandlerBuffer: Post sends a
// real HTTP POST of the form (application/x-www-form-urlencoded) on a background task; a coroutine
// yields on SendWebRequest until the response or the error has arrived.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Done when the request's task has finished. Frames here take no real time, so the
    /// frame that checks a request still on the wire waits for it to arrive.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task m_Task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            m_Task = task;
        }

        public override bool isDone
        {
            get
            {
                m_Task.Wait();
                return true;
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success, ConnectionError, ProtocolError }

        private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string m_Url;
        private readonly WWWForm m_Form;

        private UnityWebRequest(string url, WWWForm form)
        {
            m_Url = url;
            m_Form = form;
        }

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();

        public Result result { get; private set; }

        public string error { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation(Task.Run(Send));
        }

        private async Task Send()
        {
            try
            {
                using HttpResponseMessage response = await s_Client.PostAsync(m_Url, new FormUrlEncodedContent(m_Form.m_Fields));
                string body = await response.Content.ReadAsStringAsync();
                if (downloadHandler != null)
                {
                    downloadHandler.text = body;
                }
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    result = Result.ProtocolError;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
            downloadHandler = null;
        }
    }
}
