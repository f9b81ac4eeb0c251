/*
 * Adapters built on FNPCAbsAdapter that answer SDK calls and report back through DoCallback.
 * InnerAdapterInfo returns JSON holding the global fnpidraw value. InnerAdapterBase saves, reads
 * and clears machine-local values named by a param's keys, after stripping the inner keys from a
 * copy of the param. InnerAdapterYDLog turns each log call into a named event for FNLogManager,
 * unless a global or per-event flag disables it.
 */
using System;

namespace CYRARIX
{
    /// <summary>
    /// The platform's info, for the SDK's own helpers (SpecialApiUtil).
    /// </summary>
    public class InnerAdapterInfo : FNPCAbsAdapter
    {
        /// <summary>
        /// The param is not used. When the global value is null, the property stays null and toJson
        /// leaves it out, giving {}.
        /// </summary>
        public String getPlatformInfo(FNParam param)
        {
            var info = new PlatformInfo();
            info.fnpidraw = FNGlobalData.Get(FNKey.KEY_fnpidraw);
            return info.toJson();
        }
    }

    /// <summary>
    /// Values the SDK keeps on this machine: each key of the param, inner keys aside.
    /// </summary>
    public class InnerAdapterBase : FNPCAbsAdapter
    {
        private readonly StorageHelper storage = new StorageHelper("fnpc_local_data");

        public void saveLocalData(FNParam param)
        {
            // Each remaining key's value is stored under that key.
            foreach (var item in OwnKeys(param).getDictionary())
            {
                storage.Save(item.Key, item.Value);
            }
            // Code 1 is reported with no data once every key has been handed to storage.
            DoCallback(param, 1, "", null);
        }

        public void getLocalData(FNParam param)
        {
            var data = new FNParam();
            foreach (var item in OwnKeys(param).getDictionary())
            {
                // Only the param's keys matter here, not its values; a key with nothing stored
                // reads as "".
                data[item.Key] = storage.Get(item.Key, "");
            }
            DoCallback(param, 1, "", data);
        }

        public void removeLocalData(FNParam param)
        {
            foreach (var item in OwnKeys(param).getDictionary())
            {
                // Each key is cleared by saving null under it.
                storage.Save(item.Key, null);
            }
            DoCallback(param, 1, "", null);
        }

        /// <summary>
        /// Works on a copy so the caller's param keeps its inner keys.
        /// </summary>
        private static FNParam OwnKeys(FNParam param)
        {
            var copy = new FNParam();
            copy.from(param);
            FNPCUtil.RemoveFNParamInnerKey(copy);
            return copy;
        }
    }

    public class InnerAdapterCircleLife : FNPCAbsAdapter
    {
    }

    /// <summary>
    /// The YD logs, posted to FNPCConfigUrl.LOG_YD_URL unless a disable flag in FNGlobalData is true.
    /// </summary>
    public class InnerAdapterYDLog : FNPCAbsAdapter
    {
        // the open-app log goes out once init succeeded, after the platform has loaded the URLs
        public void afterInitFinish(FNParam param)
        {
            // Passing null means nothing is reported back to a caller.
            SendLog(null, "open_app", FNInnerKey.KEY_CONFIG_DISABLE_YD_OPEN_APP_LOG);
        }

        public void logLoginFinish(FNParam param)
        {
            SendLog(param, "login_finish", FNInnerKey.KEY_CONFIG_DISABLE_YD_LOGIN_FINISH_LOG);
        }

        public void logSelectServer(FNParam param)
        {
            SendLog(param, "select_server", FNInnerKey.KEY_CONFIG_DISABLE_YD_SELECT_SERVER_LOG);
        }

        public void logCreateRole(FNParam param)
        {
            SendLog(param, "create_role", FNInnerKey.KEY_CONFIG_DISABLE_YD_CREATE_ROLE_LOG);
        }

        public void logRoleLevel(FNParam param)
        {
            SendLog(param, "role_level", FNInnerKey.KEY_CONFIG_DISABLE_YD_ROLE_LEVEL_LOG);
        }

        public void logEnterGame(FNParam param)
        {
            SendLog(param, "enter_game", FNInnerKey.KEY_CONFIG_DISABLE_YD_ENTER_GAME_LOG);
        }

        private void SendLog(FNParam param, String name, String disableKey)
        {
            // The global flag is checked first, then the per-event flag; either one being true
            // skips the send.
            if (FNGlobalData.Get(FNInnerKey.KEY_CONFIG_DISABLE_YD_LOG, false) || FNGlobalData.Get(disableKey, false))
            {
                String msg = "yd log disabled: " + name;
                FNPCLog.Log(msg);
                if (param != null)
                {
                    // A disabled log is reported with code 1, the message and an empty param, so
                    // the caller sees it as a success.
                    DoCallback(param, 1, msg, new FNParam());
                }
                return;
            }
            // A null param (the open-app case) is replaced by an empty one for sending, and the
            // result is then dropped because no caller waits for it.
            FNLogManager.Instance.SendLog(param ?? new FNParam(), name, (code, msg, dataStr) =>
            {
                if (param != null)
                {
                    DoCallback(param, code, msg, dataStr);
                }
            });
        }
    }

    public class HwLangImpl : FNPCAbsAdapter
    {
        public static HwLangImpl Create()
        {
            return new HwLangImpl();
        }
    }

    public class ImageImpl : FNPCAbsAdapter
    {
        public static ImageImpl Create()
        {
            return new ImageImpl();
        }
    }
}
