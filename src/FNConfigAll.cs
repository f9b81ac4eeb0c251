/*
 * Two singletons for SDK setup and for posting logs. FNConfigAll.Load stores the test-server flag,
 * passes the param to the url config, switches the net wrapper to BGP when asked, and starts
 * fetching the init config before it reports success. FNLogManager builds a log body from the
 * common fields, the global extras and the caller's values, and posts it.
 */
using System;
using System.Collections.Generic;

namespace CYRARIX
{
    /// <summary>
    /// Loads the SDK's settings from the init param: hosts, the BGP network, the init config.
    /// </summary>
    public class FNConfigAll : FNAbsSingleton<FNConfigAll>
    {
        public void Load(FNParam param, FNBack back, FNBack initCfgBack)
        {
            FNGlobalData.PutFromParamIfNotEmpty(param, FNInnerKey.KEY_isTestServer);
            FNPCConfigUrl.Init(param);
            // bgpEnable defaults to false, so a null param or a missing key skips UseBGP.
            if (param != null && param.get<bool>(FNInnerKey.KEY_bgpEnable, false))
            {
                FNPCNetWrapper.UseBGP();
            }
            FNInitCfgManager.Instance.GetInitCfg(initCfgBack);
            // Reports success whatever happens to the init config; the outcome of that fetch goes
            // only to initCfgBack.
            back?.Invoke(1, "", "");
        }
    }

    /// <summary>
    /// Posts the SDK's own logs to FNPCConfigUrl.LOG_YD_URL.
    /// </summary>
    public class FNLogManager : FNAbsSingleton<FNLogManager>
    {
        public const String KEY_EVENT = "event";

        private readonly Dictionary<String, String> _globalExtraData = new Dictionary<String, String>();

        public void AddGlobalExtraData(String key, String value)
        {
            lock (_globalExtraData)
            {
                _globalExtraData[key] = value;
            }
        }

        public void SendLog(FNParam param, String eventName, FNBack back)
        {
            // Fields go in this order: common fields, then global extras, then the caller's
            // values. The event name is set last, so it replaces any event key from the earlier
            // sources.
            FNParam body = FNPCCommon.FillCommonParam(new FNParam());
            lock (_globalExtraData)
            {
                foreach (var item in _globalExtraData)
                {
                    body[item.Key] = item.Value;
                }
            }
            var own = new FNParam();
            // Uses a separate FNParam so that _id_, _keep_ and _api_ can be stripped before the
            // values are merged into the body.
            own.from(param);
            FNPCUtil.RemoveFNParamInnerKey(own);
            body.from(own);
            body[KEY_EVENT] = eventName;
            FNPCNetWrapper.Post(FNPCConfigUrl.LOG_YD_URL, body, (code, msg, text) =>
            {
                // Any code other than 1 is reported as -1.
                back?.Invoke(FNCode.isSucc(code) ? 1 : -1, msg, text);
            });
        }
    }
}
