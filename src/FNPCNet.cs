/*
 * HTTP on top of UnityWebRequest. FNPCNet runs one GET or POST as a coroutine on a given
 * MonoBehaviour, retries failures after set delays, and returns an FNParam holding the request
 * object and the response text. FNSampleNet runs it on the global engine object and passes back
 * only the text. FNSampleNetBGP sends the same calls through BgpClient instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace CYRARIX
{
    /// <summary>
    /// HTTP through the engine's UnityWebRequest, run as a coroutine, retried after each of retryDelay's milliseconds.
    /// </summary>
    public class FNPCNet
    {
        public const String KEY_RESPONSE = "_fn_response";
        public const String KEY_RESPONSE_DATA = "_fn_response_data";

        /// <summary>
        /// One entry per retry, in milliseconds. For example, {500, 2000} allows up to three
        /// attempts, with waits of 0.5 s and then 2 s. An empty array means a single attempt.
        /// </summary>
        public int[] retryDelay = new int[0];
        public Dictionary<String, String> headers;

        public void Get(MonoBehaviour behaviour, String url, FNParam param, FNPCNetBackRaw back)
        {
            behaviour.StartCoroutine(CoRequest(false, url, param, back));
        }

        public void Post(MonoBehaviour behaviour, String url, FNParam param, FNPCNetBackRaw back)
        {
            behaviour.StartCoroutine(CoRequest(true, url, param, back));
        }

        private IEnumerator CoRequest(bool isPost, String url, FNParam param, FNPCNetBackRaw back)
        {
            // A null retryDelay, which FNSampleNet passes when no delays are given, also means no
            // retries.
            int[] delays = retryDelay ?? new int[0];
            for (int retry = 0; ; retry++)
            {
                // A new request is built for each attempt, because a UnityWebRequest can only be
                // sent once. A POST sends the param's pairs as form fields.
                UnityWebRequest request = isPost
                    ? UnityWebRequest.Post(url, param == null ? null : new Dictionary<String, String>(param.getDictionary()))
                    : UnityWebRequest.Get(ToUrl(url, param));
                foreach (var item in headers ?? new Dictionary<String, String>())
                {
                    request.SetRequestHeader(item.Key, item.Value);
                }
                yield return request.SendWebRequest();
                var data = new FNParam();
                // Keeps the request object next to the response text.
                data.putObj(KEY_RESPONSE, request);
                data[KEY_RESPONSE_DATA] = request.downloadHandler.text;
                // Success is judged only by request.error being empty.
                if (String.IsNullOrEmpty(request.error))
                {
                    back?.Invoke(1, "success", data);
                    yield break;
                }
                // With two delays, attempts 0 and 1 fail and wait. If attempt 2 also fails, -1 is
                // reported with that attempt's error and data.
                if (retry >= delays.Length)
                {
                    back?.Invoke(-1, request.error, data);
                    yield break;
                }
                FNPCLog.Log("retry " + (retry + 1) + " of " + url + ": " + request.error);
                // Milliseconds are turned into seconds, so 1500 waits 1.5 s.
                yield return new WaitForSeconds(delays[retry] / 1000f);
            }
        }

        // the url with the param's values added to its query
        public static String ToUrl(String url, FNParam param)
        {
            // A null or empty param returns the url unchanged.
            if (param == null || param.getDictionary().Count == 0)
            {
                return url;
            }
            var builder = new StringBuilder(url);
            // Starts with & when the url already has a query, so "a?x=1" with {y: 2} gives
            // "a?x=1&y=2". Keys and values are percent-escaped, and a null value gives "key=".
            char separator = url.Contains("?") ? '&' : '?';
            foreach (var item in param.getDictionary())
            {
                builder.Append(separator).Append(Uri.EscapeDataString(item.Key))
                    .Append('=').Append(Uri.EscapeDataString(item.Value ?? ""));
                separator = '&';
            }
            return builder.ToString();
        }
    }

    public class FNSampleNet : IPCNet
    {
        public void Get(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null)
        {
            new FNPCNet { retryDelay = retryDelayMs }.Get(FNPCGlobalBehaviour.Instance, url, param, ToTextBack(back));
        }

        public void Post(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null)
        {
            new FNPCNet { retryDelay = retryDelayMs }.Post(FNPCGlobalBehaviour.Instance, url, param, ToTextBack(back));
        }

        private static FNPCNetBackRaw ToTextBack(FNPCNetBack back)
        {
            // Only the response text reaches back; FNPCNet always sets this key before it calls
            // back.
            return (code, msg, data) => back?.Invoke(code, msg, data[FNPCNet.KEY_RESPONSE_DATA]);
        }
    }

    /// <summary>
    /// Requests with failover to other hosts (BgpClient).
    /// </summary>
    public class FNSampleNetBGP : IPCNet
    {
        public void Get(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null)
        {
            Request(BGP.BgpParam.GET, url, param, back, retryDelayMs);
        }

        public void Post(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null)
        {
            Request(BGP.BgpParam.POST, url, param, back, retryDelayMs);
        }

        private void Request(String method, string url, FNParam param, FNPCNetBack back, int[] retryDelayMs)
        {
            var bgpParam = new BGP.BgpParam();
            bgpParam.url = url;
            bgpParam.method = method;
            bgpParam.SetParamObj(FNPCDD.DD("SnBqawrE"), param);
            bgpParam.SetParamObj(FNPCDD.DD("wa8vZ1ZPNaB2"), retryDelayMs);
            BGP.BgpClient.Request(bgpParam, (code, msg, response) =>
            {
                // A null response passes null text; the code and message go through unchanged.
                back?.Invoke(code, msg, response == null ? null : response.data);
            }, new BgpRequestImpl());
        }
    }
}
