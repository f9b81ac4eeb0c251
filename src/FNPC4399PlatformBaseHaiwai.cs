/*
 * Adapts the overseas PC platform to the engine's platform interface. The constructor registers
 * the shared components and stores three configuration flags. init parses arguments, fills global
 * data from the param and config, and reports success only when a uid is known. login reports the
 * stored uid, name and ext data without any UI, and switchUser quits the application. pay builds a
 * signed purchase URL from global and per-call values and opens it in a browser.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using StringDictionary = System.Collections.Generic.Dictionary<string, string>;

namespace CYRARIX
{
    /// <summary>
    /// 海外平台包工头基类
    /// PC平台的包工头，所有支持 PC 平台的包工头都必须实现这些接口。
    /// </summary>
    public class FNPC4399PlatformBaseHaiwai : FNPCAbsPlatformAdapter
    {
        /// <summary>
        /// Maps an fnpid to its fnpidunion value; init consults it only when no fnpidunion is
        /// stored yet, and an fnpid not in the map leaves fnpidunion unset.
        /// </summary>
        private StringDictionary fnpidUnionMap = new StringDictionary {
            { FNPCDD.DD("donzdz"), FNPCDD.DD("donzdE") },
            { FNPCDD.DD("u4pmyaOFqLOFyJ16"), FNPCDD.DD("JLhOFZ6") },
            { FNPCDD.DD("JLhOFZ6QL"), FNPCDD.DD("3cnzPE") },
            { FNPCDD.DD("JLhOFZ7"), FNPCDD.DD("JLhOFZ7Ufh") }
        };

        public FNPC4399PlatformBaseHaiwai()
        {
            // Create(true) registers the language and log components as well as image and
            // launcher; the three keys below all receive the same value.
            CYRARIXClientPCImpl.Add(FNPCCommonAdapter.Create(true));
            FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_OPEN_APP_LOG, FNPCDD.DD("qe0fYA"));
            FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_LOGIN_FINISH_LOG, FNPCDD.DD("qe0fYA"));
            FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_FN_REQUEST, FNPCDD.DD("qe0fYA"));
        }

        /// <summary>
        /// [包工头]:初始化
        /// </summary>
        public void init(FNParam param)
        {
            FNPCArgParser.Instance.Init(param);
            if (IsEmpty(FNGlobalData.Get(FNKey.KEY_fnpidunion)))
            {
                // FNPID-UNION映射
                string fnpid = FNGlobalData.Get(FNKey.KEY_fnpid);
                if (!IsEmpty(fnpid) && fnpidUnionMap.ContainsKey(fnpid))
                {
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_fnpidunion, fnpidUnionMap[fnpid]);
                }
            }
            // pay later reads the client secret, currency code and pay URL keys that these calls
            // fill from param.
            FNGlobalData.PutFromParamIfNotEmpty(param, FNPCCommon.KEY_clientSecret, null);
            FNGlobalData.PutFromParamIfNotEmpty(param, FNPCCommon.KEY_hwConversionIdMap, null);
            FNGlobalData.PutFromParamIfNotEmpty(param, FNPCCommon.KEY_hwTwitterConvIdMap, null);
            FNGlobalData.PutFromParamIfNotEmpty(param, FNPCCommon.KEY_currencyCode, null);


            FNGlobalData.PutFromParamIfNotEmpty(param, FNPCCommon.KEY_hwPayUrl, null);
            int ret = 1;
            string msg = FNPCDD.DD("buJlyz");
            FNParam retParms = new FNParam();
            FNConfigAll.Instance.Load(param, null, null);
            FNPCArgParser.Instance.UpdateUrlFromArgs();
            FNAbsSingleton<FNLogManager>.Instance.AddGlobalExtraData(FNPCDD.DD("bVruUL78dE"), FNGlobalData.Get(FNPCCommon.KEY_rawlog2));
            string code = FNGlobalData.Get(FNPCCommon.KEY_langcode);
            // Falls back to the current thread culture name, such as en-US, when no language code
            // is stored; the invariant culture yields an empty name.
            if (IsEmpty(code))
            {
                code = Thread.CurrentThread.CurrentCulture.Name;
            }
            FNAbsSingleton<FNLogManager>.Instance.AddGlobalExtraData(FNPCDD.DD("bVruUL78d1n"), code);

            // init still calls back when the uid is missing, with -1 and an error message instead
            // of success; retParms is always empty.
            if (string.IsNullOrEmpty(FNGlobalData.Get(FNKey.KEY_uid)))
            {
                ret = -1;
                msg = ResultMessage.ERROR_FROM_NATIVE_THREAD;
            }
            DoCallback(param, ret, msg, retParms);
        }

        public void release(FNParam param)
        {
            // Echoes a code and message taken from param back through the callback, defaulting to
            // 1 and an empty string.
            int code = param.get<int>(FNPCDD.DD("yw7KYA"), 1);
            string mes = param.get<string>(FNPCDD.DD("UaP8"), "");
            DoCallback(param, code, mes, null);
        }

        /// <summary>
        /// [包工头]:initCallbackLoginState()通过[引擎].setCallbackLoginState()回调后交付给包工头,用于登录结果状态管理
        /// </summary>
        public void setCallbackLoginState(FNParam param)
        {
            base.setCallbackLoginState(param);
        }

        /// <summary>
        /// [包工头]:  登录数据数据设置
        /// </summary>
        public void setOauthData(FNParam param)
        {
            base.setOauthData(param);
        }

        /// <summary>
        /// No login screen is shown; the result comes entirely from the uid, userName and ext
        /// values already stored in global data.
        /// </summary>
        public void login(FNParam param)
        {
            DoLoginCallback();
        }

        private void DoLoginCallback()
        {
            string uid = FNGlobalData.Get(FNKey.KEY_uid);
            string userName = FNGlobalData.Get(FNKey.KEY_userName);
            FNParam loginParms = FNGlobalData.Get(FNKey.KEY_ext);
            int code = 1;
            string msg = FNPCDD.DD("buJlyz");
            // An empty uid reports -1, but the state callback still goes out with whatever name
            // and ext data exist.
            if (IsEmpty(uid))
            {
                code = -1;
                msg = ResultMessage.ERROR_FROM_NATIVE_THREAD;
            }
            DoCallbackLoginState(code, msg, uid, userName, loginParms);
            FNPCLog.Log(FNPCDD.DD("UL786tgEYaQC3Mn") + (string)loginParms);
        }

        public void switchUser(FNParam param)
        {
            // Notifies the launcher through the log manager and then quits; param is unused and no
            // callback is made.
            FNAbsSingleton<MktsLogManager>.Instance.SendLogToLauncher(FNPCDD.DD("UBPVM5uUkWkjEJSLf5S8I4vJ05V5B4T1lnkpXUYWkJS3JA"), "");
            UnityEngine.Application.Quit();
        }

        /// <summary>
        /// [包工头]: 支付界面打开
        /// </summary>
        public void pay(FNParam param)
        {
            // The pay URL and the client secret are both required, and if either is empty the
            // callback gets -1 and no browser opens; the URL is trimmed first, so a blank value
            // counts as empty.
            string url = FNPCConfigUrl.GetUrlFromGlobalWithCheckTestServer(FNPCCommon.KEY_hwPayUrl, "");
            if (url != null)
            {
                url = url.Trim();
            }
            if (IsEmpty(url))
            {
                DoCallback(param, -1, FNPCDD.DD("qwJM5LrHJa0XOLhoOLJ2bejH"), null);
                return;
            }
            string secret = FNGlobalData.Get(FNPCCommon.KEY_clientSecret);
            if (IsEmpty(secret))
            {
                DoCallback(param, -1, FNPCDD.DD("cZifc5iTi6omZnukUsqP"), null);
                return;
            }
            // Values come from global data, such as token, device and version info, and from the
            // call's param, looked up under each of a pair of keys, with some also falling back to
            // global data.
            FNParam purchParms = new FNParam();
            purchParms[FNPCDD.DD("UwrfqLQmqL74Ytg")] = FNGlobalData.Get(FNPCCommon.KEY_oauthToken);
            purchParms[FNPCDD.DD("yw9vYtHCawhK")] = FNGlobalData.Get(FNKey.KEY_fngid);
            purchParms[FNPCDD.DD("bwJNqVJNawhK")] = FNPCUtil.GetParamGuessKV(param, new string[] { FNKey.KEY_serverId, FNPCDD.DD("bwJNqVJNawhK") });
            purchParms[FNPCDD.DD("qaPhbh7vYn")] = FNGlobalData.GetFromParamOrGlobalGuess(param, new string[] { FNKey.KEY_uid, FNPCDD.DD("qaPhbh7vYn") });
            purchParms[FNPCDD.DD("bV7XYJ7vYn")] = FNGlobalData.GetFromParamOrGlobalGuess(param, new string[] { FNKey.KEY_roleId, FNPCDD.DD("bV7XYJ7vYn") });
            purchParms[FNPCDD.DD("bV7XYJ7iytfh")] = FNGlobalData.GetFromParamOrGlobalGuess(param, new string[] { FNKey.KEY_roleName, FNPCDD.DD("bV7XYJ7iytfh") });
            purchParms[FNPCDD.DD("yuJNbVJiyuhmyw7KYA")] = FNGlobalData.GetFromParamOrGlobalGuess(param, new string[] { FNPCCommon.KEY_currencyCode, FNPCDD.DD("yuJNbVJiyuhmyw7KYA") });
            // An empty currency code is logged and replaced with a fixed default before it is
            // signed or sent.
            if (IsEmpty(purchParms[FNPCDD.DD("yuJNbVJiyuhmyw7KYA")]))
            {
                FNPCLog.Log(FNPCDD.DD("UV7COePhqxSzya0QUWSlqa0NYtHlFJ7lUwjhIxSfbw5EYLJVyaJXqckEJJPR"));
                purchParms[FNPCDD.DD("yuJNbVJiyuhmyw7KYA")] = FNPCDD.DD("JJPR");
            }
            purchParms[FNPCDD.DD("YwJCawfpUVJH")] = FNPCUtil.GetParamGuessKV(param, new string[] { FNKey.KEY_price, FNPCDD.DD("YwJCawfpUVJH") });
            purchParms[FNPCDD.DD("be0pYeJlqr7vYn")] = FNPCUtil.GetParamGuessKV(param, new string[] { FNKey.KEY_productId, FNPCDD.DD("be0pYeJlqr7vYn") });
            purchParms[FNPCDD.DD("8pP5zKAptAK224")] = FNPCUtil.GetParamGuessKV(param, new string[] { FNKey.KEY_productDesc, FNPCDD.DD("8pP5zKAptAK224") });
            purchParms[FNPCDD.DD("ywwXZU2Jsh9s4aLPHq")] = FNPCUtil.GetParamGuessKV(param, new string[] { FNKey.KEY_callbackInfo, FNPCDD.DD("ywwXZU2Jsh9s4aLPHq") });
            purchParms[FNPCDD.DD("YLhK")] = FNGlobalData.Get(FNKey.KEY_deviceId);
            purchParms[FNPCDD.DD("Uud")] = FNPCDD.DD("5Rd");
            purchParms[FNPCDD.DD("36eui8t")] = FNGlobalData.Get(FNKey.KEY_osVersion);
            purchParms[FNPCDD.DD("yaSzJVJNbwhpUE")] = FNGlobalData.Get(FNKey.KEY_appVersion);
            purchParms[FNPCDD.DD("8qe68qG")] = FNGlobalData.Get(FNKey.KEY_sdkVersion);
            purchParms[FNPCDD.DD("ywQQUVHhUr7vYn")] = FNGlobalData.Get(FNKey.KEY_cid);
            purchParms[FNPCDD.DD("bL9QqLYpbVfmqehzYA")] = FNPCDD.DD("5Rd");
            purchParms[FNPCDD.DD("YLJw6tPhJehzYA")] = FNPCDD.DD("5Rd");
            purchParms[FNPCDD.DD("8qGnJfL")] = FNGlobalData.Get(FNKey.KEY_deviceName);
            purchParms[FNPCDD.DD("buShyf7XytH8")] = FNGlobalData.GetFromParamOrGlobalGuess(param, new string[] { FNPCCommon.KEY_specLang, FNPCDD.DD("buShyf7XytH8") });
            purchParms[FNPCDD.DD("UtHp")] = FNGlobalData.Get(FNKey.KEY_operatorName);
            purchParms[FNPCDD.DD("bwPNYtJi")] = FNGlobalData.Get(FNKey.KEY_screen);
            purchParms[FNPCDD.DD("y3DmuMC27f1v*5")] = FNGlobalData.Get(FNPCCommon.KEY_advertising_id);
            purchParms[FNPCDD.DD("qaj2auPpqa0lYA")] = FNGlobalData.Get(FNPCCommon.KEY_utm_source);
            purchParms[FNPCDD.DD("qaj2awPQUaSQ6tqi")] = FNGlobalData.Get(FNPCCommon.KEY_utm_campaign);
            purchParms[FNPCDD.DD("yaJCUfPCbE")] = FNGlobalData.Get(FNPCCommon.KEY_autoStr);

            // Server time in seconds from FNPCTimeManager; the same value is both signed and sent.
            long timeSecoStamp = FNAbsSingleton<FNPCTimeManager>.Instance.GetServerSeconds();//4399原平台用的秒
            // The digest input concatenates, in this fixed order, six parameters already set, then
            // the timestamp, then the secret. A null entry adds nothing. The secret enters only
            // the MD5 and is not added to the URL parameters. Changing the order, or any of these
            // values after this line, gives a different signature.
            string src = purchParms[FNPCDD.DD("yw9vYtHCawhK")] + purchParms[FNPCDD.DD("bwJNqVJNawhK")] + purchParms[FNPCDD.DD("bV7XYJ7vYn")] + purchParms[FNPCDD.DD("be0pYeJlqr7vYn")] + purchParms[FNPCDD.DD("ywwXZU2Jsh9s4aLPHq")] + purchParms[FNPCDD.DD("YwJCawfpUVJH")] + timeSecoStamp.ToString() + secret;
            purchParms[FNPCDD.DD("qLh2YaPCytfz")] = timeSecoStamp.ToString() ?? "";
            purchParms[FNPCDD.DD("_9lwkVAT")] = FNPCUtil.MD5(src);
            purchParms[FNPCDD.DD("bVhK")] = FNGlobalData.Get(FNKey.KEY_rid);
            // The full URL with every parameter is built and logged, and param gets a type entry
            // before LauncheImpl opens it; pay itself makes no callback on this path.
            string urlStr = FNPCNet.ToUrl(url, purchParms);
            FNPCLog.Log(FNPCDD.DD("bLrHOeJNUckE") + urlStr);
            param[FNPCDD.DD("qehzYA")] = FNPCDD.DD("bLrH");
            LauncheImpl.OpenBrowserReal(this, param, urlStr);
        }

        /// <summary>
        /// This and the logging hooks below have empty bodies and send no callback.
        /// </summary>
        public void logLoginFinish(FNParam param)
        {
        }

        public void logSelectServer(FNParam param)
        {
            // 空函数体
        }

        public void logCreateRole(FNParam param)
        {
            // 空函数体
        }

        /// <summary>
        /// [包工头]: (option) 角色等级
        /// </summary>
        public void logRoleLevel(FNParam param)
        {
            // 空函数体
        }

        /// <summary>
        /// [包工头]: (must) 进入游戏日志
        /// </summary>
        public void logEnterGame(FNParam param)
        {
            // 空函数体
        }

        /// <summary>
        /// [包工头]:退出对话框，未实现
        /// </summary>
        public void showExitDialog(FNParam param)
        {
            // No dialog is shown; the callback reports code 2 with an empty message.
            int code = 2;
            string msg = "";
            DoCallback(param, code, msg, null);
        }
    }
}
