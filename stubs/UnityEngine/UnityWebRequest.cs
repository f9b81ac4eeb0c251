// Stand-in for the game engine (Unity): UnityWebRequest, doing real HTTP through the framework's HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly HttpMethod _method;
        private readonly Dictionary<string, string> _form;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public string url { get; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string url, HttpMethod method, Dictionary<string, string> form)
        {
            this.url = url;
            _method = method;
            _form = form;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Get, null);
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            return new UnityWebRequest(uri, HttpMethod.Post, formFields ?? new Dictionary<string, string>());
        }

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            // The request runs on a thread-pool task and isDone turns true there, not on an engine
            // frame on the main thread as in Unity.
            Task.Run(async () =>
            {
                try
                {
                    var message = new HttpRequestMessage(_method, url);
                    foreach (var header in _headers)
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    if (_form != null)
                    {
                        message.Content = new FormUrlEncodedContent(_form);
                    }
                    using (HttpResponseMessage response = await _client.SendAsync(message))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.text = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed connection gives the exception's own message, not the error strings
                    // Unity uses.
                    error = (e.InnerException ?? e).Message;
                }
                operation.isDone = true;
            });
            return operation;
        }
    }
}
