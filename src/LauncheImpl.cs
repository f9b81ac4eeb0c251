/*
 * Turns game-side API calls into events for a separate launcher process and reports each outcome
 * through DoCallback. Simple calls such as the restart notice and language choice send one event
 * through MktsLogManager.SendLogToLauncher and report success at once. Request-style calls go
 * through sendLogToLauncherWithRequest, which opens a ShareMem under a request id, sends the event
 * once that channel answers, then reads the launcher's reply and parses it on the main thread.
 * Browser calls either open the URL directly or ask the launcher to open it. init stores URLs in
 * FNGlobalData that later calls read, and release closes every ShareMem opened.
 */
using System.Collections.Generic;
using System;
using UnityEngine.Scripting;
using UnityEngine;

namespace CYRARIX
{
    /// <summary>
    /// Public API methods take one FNParam and always answer through DoCallback, inherited from
    /// FNPCAbsAdapter, with code 1 for success and -1 for failure.
    /// </summary>
    public class LauncheImpl : FNPCAbsAdapter
    {
        

        /**
         * 这个方法无用，主要是为了强制打入 api=* 的原因
         */
        public static LauncheImpl Create()
        {
            LauncheImpl it = new LauncheImpl();

            
            // The branch only calls each public API once with null, so that every method is
            // referenced from code. Whether it runs depends on what ToString returns compared with
            // the fixed string.
            if (it.ToString() == FNPCDD.DD("1VJwYaOEJe0fYA"))
            { 
                //! 请检查混淆是否加入FNSDK
                it.init(null);
                it.release(null);
                it.notifyRestartGame(null);
                it.hw_api_selectLanguage(null);
                it.hw_api_uploadEmail(null);
                it.hw_api_socialShare(null);
                it.showbrs(null);
                it.openBrowser(null);
                it.hw_api_openCustomerServices(null);
                it.setCallbackHWCustomerServiceState(null);
                it.hw_api_openSdkWebview(null);
            }
            return it;
        }

        /// <summary>
        /// [Preserve] stops Unity's code stripping from removing this method, since in the shown
        /// code only Create calls it directly.
        /// </summary>
        [Preserve]
        public void init(FNParam param)
        {

            // hw_api_uploadEmail and hw_api_socialShare later read these two keys from
            // FNGlobalData, and fall back to built-in defaults when they are empty.
            FNGlobalData.PutFromParamIfNotEmpty(param, FNPCCommon.KEY_hwUploadEmailUrl);
            FNGlobalData.PutFromParamIfNotEmpty(param, FNPCCommon.KEY_hwVKShareUrl);
        }

        [Preserve]
        public void release(FNParam param)
        {
            // Closes every non-null ShareMem opened so far. The list is not cleared, so the closed
            // entries stay in it.
            FNPCLog.Log(FNPCDD.DD("") + _shareMemList.Count);
            foreach (var it in _shareMemList)
            {
                if (it != null)
                {
                    it.Close();
                }
            }
        }


        [Preserve]
        public void notifyRestartGame(FNParam param)
        {
            

            // Inner keys are removed from the new FNParam rather than from param, which DoCallback
            // below still receives.
            FNParam param_launcher = new FNParam();
            param_launcher.from(param);
            FNPCUtil.RemoveFNParamInnerKey(param_launcher);
            FNAbsSingleton<MktsLogManager>.Instance.SendLogToLauncher(FNPCDD.DD("yL4XbSJQUL7KyujNbV0fYA"), param_launcher);
            // Success is reported right away. The error string returned by SendLogToLauncher is
            // not checked.
            DoCallback(param, 1, FNPCDD.DD("buJlyz"), new FNParam());
        }

        

        [Preserve]
        public void hw_api_selectLanguage(FNParam param)
        {
            
            // Takes the value from whichever of the three candidate keys param holds. The launcher
            // gets it under one key, and it is stored as KEY_specLang only when non-empty.
            string value = FNPCUtil.GetParamGuessKV(param, FNPCDD.DD("6eqmbLrNytfmULriYuJQYwJmqehzYA"),
                FNPCDD.DD("ULriYuJQYw5"), FNPCDD.DD("buShyC9QUVb"));

            FNParam param_launcher = new FNParam();
            param_launcher[FNPCDD.DD("ULriYuJQYw5")] = value;
            FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_specLang, value);
            FNAbsSingleton<MktsLogManager>.Instance.SendLogToLauncher(FNPCDD.DD("buqvqLPkaw9QUVqfytqh"), param_launcher);
            
            DoCallback(param, 1, FNPCDD.DD("buJlyz"), new FNParam());
        }

        [Preserve]
        public void hw_api_uploadEmail(FNParam param)
        {
            // Uses the URL stored by init and otherwise the default. The second check fails the
            // call only when the default is empty too.
            String hwUploadEmailUrl = FNGlobalData.Get(FNPCCommon.KEY_hwUploadEmailUrl);
            if (string.IsNullOrEmpty(hwUploadEmailUrl))
            {
                hwUploadEmailUrl = FNPCCommon.DEFAULT_UPLOAD_EMAIL_URL;
            }
            if (string.IsNullOrEmpty(hwUploadEmailUrl))
            {
                DoCallback(param, -1, FNPCDD.DD("qaSXUwrKOLJ2ythXOeJNUxSvbNShUaSCFA"), new FNParam());
                return;
            }

            FNParam param_launcher = new FNParam();
            param_launcher[FNPCDD.DD("qaSXUwrKawJ2ythXauJNUn")] = hwUploadEmailUrl ?? "";

            // The timeout is 300000 ms, five minutes. isOnce keeps its default of true, so the
            // channel closes after the first reply.
            sendLogToLauncherWithRequest(param, FNPCDD.DD("6eqmyaSvauJzUL7QYRJ2ythX"), FNPCDD.DD("qaSXUwrKawJ2ythX"), param_launcher, 300000);
        }

        /// <summary>
        /// Holds the channel of the last webview request, so that a new request can close the old
        /// one and only one stays open.
        /// </summary>
        ShareMem _sdkWebviewMem;
        [Preserve]
        public void hw_api_openSdkWebview(FNParam param)
        {
            if(_sdkWebviewMem != null)
                _sdkWebviewMem.Close();

            // The URL is required; uiParam is passed on to the launcher as given, even when empty.
            string url = param[FNPCDD.DD("6eqmbLrNytfmqa0X")];
            string uiParam = param[FNPCDD.DD("6eqmbLrNytfmqLhCUL5")];

            if (string.IsNullOrEmpty(url))
            {
                DoCallback(param, -1, FNPCDD.DD(""), new FNParam());
                return;
            }

            FNParam param_launcher = new FNParam();
            param_launcher[FNPCDD.DD("qa0X")] = url;
            param_launcher[FNPCDD.DD("qLhCUL5")] = uiParam;

            // isOnce is false and the timeout is 360000000000 ms, about 4167 days, so the channel
            // stays open and each launcher reply produces another DoCallback.
            _sdkWebviewMem = sendLogToLauncherWithRequest(param, FNPCDD.DD(""), FNPCDD.DD(""),
                param_launcher, 360000000000L, false);
        }

        [Preserve]
        public void hw_api_socialShare(FNParam param)
        {
            string conv_key = param[FNPCDD.DD("yajCWSWLqQJN")];
            string lang = param[FNPCDD.DD("UtJobwr8YA")];
            string image_url = param[FNPCDD.DD("yajCytPkUtJiqed")];

            // Only conv_key is required; without it the call fails at once.
            if (string.IsNullOrEmpty(conv_key))
            {
                DoCallback(param, -1, FNPCDD.DD(""), new FNParam());
                return;
            }

            // Only conv_key is lowercased, so a match needs KEY_vk_moments to be lowercase as
            // well.
            if (conv_key.ToLower().Equals(FNPCCommon.KEY_vk_moments))
            {
                String url = FNGlobalData.Get(FNPCCommon.KEY_hwVKShareUrl);
                if (string.IsNullOrEmpty(url))
                {
                    url = FNPCCommon.DEFAULT_VK_SHARE_URL;
                }
                // The launcher receives urlFull, built by FNPCUtil.ToUrlFull from the stored or
                // default base URL and param.
                String urlFull = FNPCUtil.ToUrlFull(url, param);
                
                FNParam param_launcher = new FNParam();
                param_launcher[FNPCDD.DD("qehCy2nJ")] = urlFull ?? "";
                
                sendLogToLauncherWithRequest(param, FNPCDD.DD("6eqmyaSvauPpywhQUrPkya0h"), FNPCDD.DD("qehCy2nJ"), param_launcher, 300000);
            }
            else
            {
                // Any key other than the VK one fails, with the key appended to the message.
                DoCallback(param, -1, FNPCDD.DD("bwQQbV5E6wJHOLHpqxSoqaSzUu0CYtAsOn") + conv_key, new FNParam());
            }
        }

        /// <summary>
        /// Every ShareMem created by sendLogToLauncherWithRequest is added here so release can
        /// close it. Entries are never removed in this class, so the list grows with each request.
        /// </summary>
        List<ShareMem> _shareMemList = new List<ShareMem>();

        /// <summary>
        /// Channel of the customer-service state subscription, replaced on each call to
        /// setCallbackHWCustomerServiceState.
        /// </summary>
        ShareMem _csMem = null;

        /// <summary>
        /// The request id is apiName joined to a value from param. Two calls with the same apiName
        /// and the same value therefore share an id. The id goes into eventParam so the launcher
        /// can answer on the matching ShareMem. The method returns the ShareMem so callers using
        /// isOnce false can keep it and close it later.
        /// </summary>
        private ShareMem sendLogToLauncherWithRequest(FNParam param, string apiName, string eventName, FNParam eventParam, 
            long checkTimeoutMs, bool isOnce=true)
        {
            String requestId = apiName + FNPCDD.DD("IA") + param[FNPCDD.DD("awhKaz")];
            eventParam[FNPCDD.DD("bwhKawhK")] = requestId ?? "";


            ShareMem memTmp = new ShareMem();

            // The event is sent only inside the Create callback, after the channel exists, so the
            // reply has somewhere to arrive. A code other than 1 is only logged, and sending goes
            // ahead anyway.
            memTmp.Create(requestId, (code, msg) =>
            {
                if (code != 1)
                {
                    FNPCLog.Log(msg ?? "");
                }

                string sendToLauncherErrorMsg = FNAbsSingleton<MktsLogManager>.Instance.SendLogToLauncher(eventName, eventParam);
                // A send failure closes the channel and reports -1 with the error and eventParam
                // cast to a string. The closed ShareMem stays in _shareMemList.
                if (!string.IsNullOrEmpty(sendToLauncherErrorMsg))
                {
                    memTmp.Close();
                    DoCallback(param, -1, 
                        FNPCDD.DD("yw7iUMSCUNSXyaJiywQhbMSVythX3Mn") + sendToLauncherErrorMsg + FNPCDD.DD("OxC+On") + (string)eventParam, new FNParam());
                    return;
                }
                
                memTmp.ReadText(checkTimeoutMs, isOnce, (text) =>
                {
                    // The reply is handled through RunOnMainThread, so parsing and DoCallback run
                    // on the main thread rather than on the thread that read the text.
                    FNPCGlobalBehaviour.Instance.RunOnMainThread(() =>
                    {
                        if (isOnce)
                        {
                            memTmp.Close();
                        }

                        FNPCLog.Log(apiName + "返回" + text);
                        
                        doCallbackWhenSendLogToLauncher(param, text);
                    });

                }, 200);
            });
            
            // Added before any reply arrives, so release can close it even while a read is still
            // pending.
            _shareMemList.Add(memTmp);
            return memTmp;
        }

        

        /// <summary>
        /// Builds the callback from the reply text. Empty text gives code -1, an empty message and
        /// an empty payload.
        /// </summary>
        void doCallbackWhenSendLogToLauncher(FNParam param, string text)
        {
            FNPCLog.Log(FNPCDD.DD("buJlyynVS19a") + text);
            int code = -1;
            string msg = FNPCDD.DD("");
            FNParam payload = new FNParam();

            if (!string.IsNullOrEmpty(text))
            {
                // The reply string is converted to an FNParam by assignment, through a conversion
                // that FNParam provides.
                FNParam rspParam = text;//解析成功了的，继续回调

                string retcode = rspParam.get(FNPCDD.DD("yw7KYA"));
                if (!string.IsNullOrEmpty(retcode))//逻辑成功
                {
                    msg = rspParam.get(FNPCDD.DD("UaP8"));
                    // A return code equal to the fixed success value maps to 1. Any other value is
                    // read as an int, with -999 when it is not numeric, and the reply text is used
                    // as the message when none is given.
                    if (retcode.Equals(FNPCDD.DD("dA")))
                    {
                        code = 1;
                    }
                    else
                    {
                        code = rspParam.get(FNPCDD.DD("yw7KYA"), -999);
                        if (string.IsNullOrEmpty(msg))
                        {
                            msg = FNPCDD.DD("yw7iKrvolA") + text;
                        }
                    }

                    String strPayload = rspParam.get(FNPCDD.DD(""));
                    // The payload replaces the empty default only when the reply holds a non-empty
                    // value for it.
                    if (!IsEmpty(strPayload))
                    {
                        payload = strPayload;
                    }
                }
                else
                {
                    // A reply without a return code is reported as -1, with the raw text in the
                    // message.
                    msg = FNPCDD.DD("yw7iKrvolA") + text;
                }

            }

            DoCallback(param, code, msg, payload);
        }

        [Preserve]
        public void showbrs(FNParam param)
        {
            // Alias: exactly the same as openBrowser.
            openBrowser(param);
        }

        [Preserve]
        public void openBrowser(FNParam param)
        {

            string url = param[FNPCDD.DD("qa0X")];
            OpenBrowserReal(this, param, url);
        }

        /// <summary>
        /// Static so that any FNPCAbsAdapter can use it. With a null adapter, no callback is sent,
        /// even on failure.
        /// </summary>
        [Preserve]
        public static void OpenBrowserReal(FNPCAbsAdapter adapter, FNParam param, String url)
        {
            if(string.IsNullOrEmpty(url))
            {
                if (adapter != null)
                    adapter.DoCallback(param, -1, FNPCDD.DD("qa0XOLhoOLJ2bejH"), new FNParam());
                return;
            }
            int code = 1;
            string msg = FNPCDD.DD("buJlyz");
            //自动添加协议头
            if (!url.Contains(FNPCDD.DD("3MTp")))
            {
                url = FNPCDD.DD("6ejCbedsINT") + url;
            }

            // When this flag is true, the URL opens in the system browser without the launcher,
            // and code stays 1.
            if (param.get<bool>(FNPCDD.DD("6aP1FaPCYtfxbV7ubwJN"), false))
            {
                Application.OpenURL(url);
            }
            else
            {
                FNParam param_launcher = new FNParam();
                param_launcher[FNPCDD.DD("qa0X")] = url;
                param_launcher[FNPCDD.DD("Uu0vYtHCyajvUwg")] = param[FNPCDD.DD("Uu0vYtHCyajvUwg")];
                // The two int values are sent as decimal strings, 0 when absent. The bool is sent
                // as one of two fixed strings.
                param_launcher[FNPCDD.DD("uq")] = param.get<int>(FNPCDD.DD("uq"), 0) + "";
                param_launcher[FNPCDD.DD("6LJvYwQC")] = param.get<int>(FNPCDD.DD("6LJvYwQC"), 0) + "";
                param_launcher[FNPCDD.DD("5KJ7")] = param.get<bool>(FNPCDD.DD("5KJ7"), false) ? FNPCDD.DD("qe0fYA") : FNPCDD.DD("");
                param_launcher[FNPCDD.DD("qehzYA")] = param.get(FNPCDD.DD("qehzYA"));

                // A default is filled in when the caller gave no value for this field.
                if (string.IsNullOrEmpty(param_launcher[FNPCDD.DD("Uu0vYtHCyajvUwg")]))
                    param_launcher[FNPCDD.DD("Uu0vYtHCyajvUwg")] = FNPCDD.DD("ULriYePlyaSh");

                FNPCUtil.RemoveFNParamInnerKey(param_launcher);
                // A non-empty result means the event could not reach the launcher window. The URL
                // then opens directly, and code stays 1, so the caller still sees success.
                String ret = FNAbsSingleton<MktsLogManager>.Instance.SendLogToLauncher(FNPCDD.DD("buOCRByAZh"), param_launcher);
                if (!string.IsNullOrEmpty(ret))
                {
                    code = 1;
                    msg = FNPCDD.DD("UuShUMSXyaJiywQhbMSMbV7ubwJNOLYQ6tzXOeJoYWSoFaPCYtCEy80pquPhbMSvU8PCYtrKIMShb8OEUaP83Mn") + ret;
                    FNPCLog.Log(msg);
                    
                    Application.OpenURL(url);
                }
            }

            if (adapter != null)
                adapter.DoCallback(param, code, msg, new FNParam());
        }

        [Preserve]
        public void hw_api_openCustomerServices(FNParam param)
        {

            // Width and height come from the caller when given. Otherwise they come from the init
            // config, or 350 and 600. These writes, and the two fixed values below, change the
            // caller's param object.
            FNParam defaultConfigParam = FNPCCommon.GetInitParam();
            param[FNPCDD.DD("uq")] = param.get<int>(FNPCDD.DD("uq"), defaultConfigParam.get<int>(FNPCCommon.KEY_hwCustomerServicesWidth, 350)) + "";
            param[FNPCDD.DD("6LJvYwQC")] = param.get<int>(FNPCDD.DD("6LJvYwQC"), defaultConfigParam.get<int>(FNPCCommon.KEY_hwCustomerServicesHeight, 600)) + "";
            param[FNPCDD.DD("qehzYA")] = FNPCDD.DD("6LJXbn");
            param[FNPCDD.DD("5KJ7")] = FNPCDD.DD("qe0fYA");

            string url = param[FNPCDD.DD("qa0X")];
            // With no URL in param, the configured customer-service URL is used, and after that
            // the built-in default.
            if (IsEmpty(url))
            {
                url = defaultConfigParam.get(FNPCCommon.KEY_hwCustomerServicesUrl, FNPCCommon.DEFAULT_CUSTOMER_SERVICES_URL);
            }

            // Common parameters, plus role and server ids, are taken from param first and from
            // FNGlobalData otherwise. They are attached to the URL before OpenBrowserReal opens
            // it.
            FNParam paramEx = FNPCCommon.FillCommonParam(new FNParam());
            paramEx[FNPCDD.DD("bV7XY5hK")] = param.get(FNPCDD.DD("6eqmbLrNytfmbV7XY5hK"), FNGlobalData.Get(FNKey.KEY_roleId));
            paramEx[FNPCDD.DD("bV0AZdtfYbTvUA")] = param.get(FNPCDD.DD("buOCQrlzOLJ3KrunRchn"), FNGlobalData.Get(FNKey.KEY_serverId));
            paramEx[FNPCDD.DD("bujpb8h3Uwjh")] = param.get(FNPCDD.DD("6eqmbLrNytfmbujpb8h3Uwjh"));

            String urlFull = FNPCUtil.ToUrlFull(url, paramEx);
            OpenBrowserReal(this, param, urlFull);
        }

        [Preserve]
        public void setCallbackHWCustomerServiceState(FNParam param)
        {
            // Only one subscription is kept: the previous channel is closed before a new one is
            // opened.
            if (_csMem != null)
                _csMem.Close();

            FNParam eventParam = new FNParam();
            
            // The long timeout and isOnce false keep this channel listening, so every state change
            // the launcher sends arrives as a separate DoCallback.
            _csMem = sendLogToLauncherWithRequest(param, FNPCDD.DD("bwJCAwrXUL0Qyw2OJCPfbujpUtJN5wJNqVhlYJPCyajh"), FNPCDD.DD(""), eventParam,
                360000000000L, false);
        }
    }
}
