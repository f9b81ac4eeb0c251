/*
 * Performs one network request for the request layer. DoRequest pulls the request parameters and
 * retry delays out of a BgpParam and sends a GET or POST through FNPCNet on the global behaviour.
 * It then turns the raw reply into a BgpResponse, delivered to bgpBack as (state, msg, response).
 * IsFailedResponse lets a reply with code 1 still count as a failure when its text carries two
 * marker strings.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;

namespace CYRARIX
{
    /// <summary>
    /// 基础扩展库
    /// 对接包工头请求接口
    /// </summary>
    class BgpRequestImpl : BGP.IBgpRequest
    {
        /// <summary>
        /// Returns true only when the lowercased text contains both markers; null or empty text
        /// returns false.
        /// </summary>
        private bool IsFailedResponse(string text)
        {
            if (text != null)
            {
                if (text.Length > 0)
                {
                    text = text.ToLowerInvariant();
                    if (text.Contains(FNPCDD.DD("BLQCUtz")))
                    {
                        if (text.Contains(FNPCDD.DD("#pJNaV9Wlyz.buJlyz")))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void DoRequest(string curUrl, string type, BGP.BgpParam bgpParam, Action<int, string, BGP.BgpResponse> bgpBack)
        {
            // GetParamObj(key) indexes the dictionary directly, so this key must be present, or
            // KeyNotFoundException is thrown before the try block; a value of another type becomes
            // null.
            FNParam requestParam = bgpParam.GetParamObj(FNPCDD.DD("SnBqawrE")) as FNParam;

            int[] retryDelay;
            // The L0 stage may supply its own delay array under a tag key, which must exist
            // because the same throwing lookup is used, and a null value there gives {1, 1, 2};
            // every other stage uses {1, 2}.
            if (type.Equals(BGP.BgpCode.TYPE_MAIN_L0))
            {
                object retryDelayObj = bgpParam.GetParamObj(FNPCDD.DD("wa8vZ1ZPNaB2"));
                if (retryDelayObj != null)
                {
                    retryDelay = retryDelayObj as int[];
                }
                else
                {
                    retryDelay = new int[] { 1, 1, 2 };
                }
            }
            else
            {
                retryDelay = new int[] { 1, 2 };
            }

            FNPCNetBackRaw fnBack = new FNPCNetBackRaw(
                (code, msg, data) =>
                {
                    BGP.BgpResponse resp = new BGP.BgpResponse();
                    if (data != null)
                    {
                        object respObj = data.getObj(FNPCNet.KEY_RESPONSE);
                        if (respObj != null)
                        {
                            UnityWebRequest unityWebRequest = respObj as UnityWebRequest;

                            resp.httpCode = unityWebRequest.responseCode; // 200, 404, 300
                            resp.msg = msg;
                        }
                    }
                    // When no response object was present, resp.msg is still empty, so the
                    // callback's own msg is used.
                    resp.msg = string.IsNullOrEmpty(resp.msg) ? msg : resp.msg;
                    // Code 1 means success unless IsFailedResponse matches; otherwise HTTP 401,
                    // 403 or 404 give CANCEL, and anything else, including a reply with no
                    // response object, gives FAIL.
                    if (code == 1)
                    {
                        resp.data = data[FNPCNet.KEY_RESPONSE_DATA];
                        if (IsFailedResponse(data))
                        {
                            resp.state = BGP.BgpCode.FAIL;
                            resp.msg = FNPCDD.DD("bVJoqt9COLhoOLQCUtz");
                        }
                        else
                        {
                            resp.state = BGP.BgpCode.SUCC;
                            resp.msg = FNPCDD.DD("bVJoqt9COLhoOL74");
                        }
                    }
                    else if (resp.httpCode == 401L || resp.httpCode == 403L || resp.httpCode == 404L)
                    {
                        resp.state = BGP.BgpCode.CANCEL;
                    }
                    else
                    {
                        resp.state = BGP.BgpCode.FAIL;
                    }
                    if (bgpBack != null)
                    {
                        bgpBack(resp.state, resp.msg, resp);
                    }
                }
            );

            FNPCNet fnNet = new FNPCNet();
            fnNet.retryDelay = retryDelay;

            try
            {
                // Case-sensitive match against BgpParam.POST; every other method value is sent
                // with Get.
                if (bgpParam.method.Equals(BGP.BgpParam.POST))
                {
                    fnNet.Post(FNPCGlobalBehaviour.Instance, curUrl, requestParam, fnBack);
                }
                else
                {
                    fnNet.Get(FNPCGlobalBehaviour.Instance, curUrl, requestParam, fnBack);
                }
            }
            catch (System.Exception exception)
            {
                // Only exceptions thrown synchronously by Post or Get land here; they are reported
                // as FAIL with httpCode -1, empty data and the exception attached, and the message
                // joins the exception type name to its message.
                string excMs = exception.GetType()?.ToString() + FNPCDD.DD("Ixn") + exception.Message;
                FNPCLog.LogAlways(FNPCDD.DD("Rg4ICNlEIefJYLk") + excMs);
                BGP.BgpResponse response = new BGP.BgpResponse();
                response.state = BGP.BgpCode.FAIL;
                response.msg = excMs;
                response.httpCode = -1;
                response.data = "";
                response.exception = exception;
                if (bgpBack != null)
                {
                    bgpBack(BGP.BgpCode.FAIL, excMs, response);
                }
            }
        }
    }
}
