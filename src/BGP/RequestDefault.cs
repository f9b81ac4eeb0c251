/*
 * Default IBgpRequest that sends one GET or POST through FNPCNet and turns the outcome into a
 * BgpResponse, mapping result code 1 to BgpCode.SUCC and anything else to BgpCode.FAIL.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace CYRARIX.BGP
{
    //默认请求
    public class RequestDefault : IBgpRequest
    {
        //默认实现网络请求的方式
        public void DoRequest(string curUrl, string type, BgpParam param, Action<int /*state*/, string /*msg*/, BgpResponse /*response*/> bgpBack)
        {
            FNPCNet net = new FNPCNet();
            net.retryDelay = new int[1];//多重试一次
            net.headers = param.GetHeaders();
            // Extra parameters are copied into an FNParam and sent as request parameters, separate
            // from the headers set above.
            Dictionary<string, string> headers = param.GetExtParams();
			FNParam _headers = new FNParam ();
			if (headers != null && headers.Count > 0) {
				foreach (var item in headers) {
					_headers[item.Key] = item.Value;
				}
			}

            long startTime = FNPCUtil.GetMilliseconds();
            FNPCNetBackRaw netback = (code, msg, data) => {
                BgpResponse responseData = new BgpResponse();
                responseData.time = FNPCUtil.GetMilliseconds() - startTime;
                if (data != null) {
                    // HTTP status and error text come from the UnityWebRequest when the result
                    // carries one. That error text takes the place of msg unless it is empty.
                    object response = data.getObj(FNPCNet.KEY_RESPONSE);
                    if(response != null) {
                        UnityWebRequest unityWr = response as UnityWebRequest;
                        responseData.httpCode = unityWr.responseCode;
                        responseData.msg = unityWr.error;
                    }
                }
                responseData.msg = string.IsNullOrEmpty(responseData.msg) ? msg: responseData.msg;
                if(code == 1){
                    responseData.data = data[FNPCNet.KEY_RESPONSE_DATA];
                    responseData.state = BgpCode.SUCC;//成功
                }else {
                    responseData.state = BgpCode.FAIL;
                }
                // requestUrl is the URL actually sent, and rawUrl is the parameter's original URL,
                // which BgpClientProxy uses to tell the main host from a substitute.
                responseData.requestUrl = curUrl;
                responseData.rawUrl = param.GetUrl();
                if(bgpBack != null){
                    bgpBack(responseData.state, responseData.msg, responseData);
                }
            };
            try {//get 还是 post
                if(param.GetMethod().Equals(BgpParam.POST)){
                    net.Post(FNPCGlobalBehaviour.Instance, curUrl, _headers, netback);
                }else {
                    net.Get(FNPCGlobalBehaviour.Instance, curUrl, _headers, netback);
                }
            }
            catch(Exception e){
                // A failure while starting the request is passed to the same callback with code
                // -1, so callers still receive a FAIL response.
                string msg = e.GetType()?.ToString() + FNPCDD.DD("Ixn") + e.Message;
                FNPCLog.LogAlways(FNPCDD.DD("") + msg);
                if(netback != null){
                    netback(-1, msg, "");
                }
            }
        }
    }
}
