/*
 * Fetches the init configuration and shares one result with every caller. GetInitCfg answers at
 * once after a success and queues callbacks while a request is in flight. Otherwise it starts
 * LoadInitCfg. LoadInitCfg either finishes locally when requests are disabled, or sends a GET
 * carrying app and device fields read from global data. Either way it stores code, message and
 * data, then invokes the direct callback followed by all queued ones. A failed result leaves the
 * state at FAIL, so the next GetInitCfg call requests again.
 */
using System.Collections.Generic;

namespace CYRARIX
{
    public class FNInitCfgManager : FNAbsSingleton<FNInitCfgManager>
    {
        /// <summary>
        /// Last result, replayed to later callers once the state is SUCC; mDataParam is assigned
        /// the same data string.
        /// </summary>
        private int mCode = -1;
        private string mMsg = "";
        private string mData = "";
        private FNParam mDataParam = new FNParam();

        private const int NONE = 0; //none
        private const int REQUESTING = 1; //requesting
        private const int SUCC = 2; //succ
        private const int FAIL = -10; //fail

        /// <summary>
        /// Request state; only SUCC makes GetInitCfg reply from the stored result without a
        /// request.
        /// </summary>
        private int cfgState = NONE;
        /// <summary>
        /// Callbacks from calls made while REQUESTING; they run and the list is cleared when the
        /// request completes.
        /// </summary>
        private List<FNBack> waitBacks = new List<FNBack>();

        public void GetInitCfg(FNBack back = null)
        {
            if (cfgState == SUCC)
            {
                back?.Invoke(mCode, mMsg, mData);
            }
            else if (cfgState == REQUESTING)
            {
                // A null callback during a request is dropped rather than queued.
                if (back != null)
                {
                    waitBacks.Add(back);
                }
            }
            else
            {
                // Covers NONE and FAIL, so a failed fetch is retried on the next call; calling
                // LoadInitCfg directly while REQUESTING would start a second request.
                LoadInitCfg(back);
            }
        }

        public void LoadInitCfg(FNBack back)
        {
            // A non-empty init-config URL in global data overrides the disable flag and replaces
            // the default endpoint.
            bool disableFnRequest = FNGlobalData.Get(FNInnerKey.KEY_CONFIG_DISABLE_FN_REQUEST, false);
            string url = FNPCConfigUrl.FN_INITCFG_URL;
            string tmpUrl = FNGlobalData.Get(FNInnerKey.KEY_initcfgUrl);
            if (!string.IsNullOrEmpty(tmpUrl))
            {
                disableFnRequest = false;
                url = tmpUrl;
            }
            // Completes synchronously with a fixed local result and code 1, with no network call.
            if (disableFnRequest)
            {
                FNPCLog.Log("ignore gift cfg request");
                mData = FNPCDD.DD("FuC");
                mMsg = FNPCDD.DD("ywY8OLPQUVPhUn");
                mDataParam = mData;
                cfgState = SUCC;
                mCode = 1;
                if (back != null)
                {
                    back(mCode, mMsg, mData);
                }
                // Queued callbacks run after the direct one, then the queue is emptied so none of
                // them is called twice.
                foreach (var bk in waitBacks)
                {
                    if (bk != null)
                    {
                        bk(mCode, mMsg, mData);
                    }
                }
                waitBacks.Clear();
            }
            else 
            {
                var requestParam = new FNParam();
                // FillFromGlobal takes the request field name and the global key; the fields from
                // the os entry onward are assigned directly from FNGlobalData.Get.
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("yw9vYtHCawhK"), FNKey.KEY_fngid);
                FNGlobalData.FillFromGlobal(requestParam, "", FNKey.KEY_fnpid);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("yaSzauYhb8PvUwg"), FNKey.KEY_appVersion);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("bwj4auYhb8PvUwg"), FNKey.KEY_sdkVersion);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("YLhK"), FNKey.KEY_deviceId);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("YLJw"), FNKey.KEY_deviceName);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("bwPNYtJi"), FNKey.KEY_screen);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("UtHp"), FNKey.KEY_operatorName);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("UVC"), FNKey.KEY_networkName);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("ywhK"), FNKey.KEY_cid);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("ythK"), FNKey.KEY_aid);
                FNGlobalData.FillFromGlobal(requestParam, FNPCDD.DD("UwhK"), FNKey.KEY_oid);
                requestParam[FNPCDD.DD("Uud")] = FNGlobalData.Get(FNKey.KEY_os);
                requestParam[FNPCDD.DD("UuPvYn")] = FNGlobalData.Get(FNKey.KEY_osId);
                requestParam[FNPCDD.DD("YLJw6tPhJehzYA")] = FNGlobalData.Get(FNKey.KEY_deviceType);
                requestParam[FNPCDD.DD("bVhK")] = FNGlobalData.Get(FNKey.KEY_rid);
                requestParam[FNPCDD.DD("qthK")] = FNGlobalData.Get(FNKey.KEY_uid);
                // Set before sending, so calls arriving before the reply are queued instead of
                // triggering duplicate requests.
                cfgState = REQUESTING;
                FNPCNetWrapper.Get(url: url, param: requestParam, back: delegate (int code, string msg, string dataStr)
                {
                    // One particular response body is replaced by the same data value the disabled
                    // path uses before it is stored and passed on.
                    if (dataStr == FNPCDD.DD("tfC"))
                    {
                        dataStr = FNPCDD.DD("FuC");
                    }
                    mData = dataStr;
                    mMsg = msg;
                    mDataParam = dataStr;
                    // The state depends only on FNCode.isSucc(code); a failed result is still
                    // stored and delivered, but leaves FAIL so the next GetInitCfg retries.
                    cfgState = FNCode.isSucc(code) ? SUCC : FAIL;
                    mCode = code;
                    if (back != null)
                    {
                        back(code, msg, dataStr);
                    }
                    foreach (var bk in waitBacks)
                    {
                        if (bk != null)
                        {
                            bk(code, msg, dataStr);
                        }
                    }
                    waitBacks.Clear();
                    return;
                });
            }
        }
    }
}
