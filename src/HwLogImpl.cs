/*
 * Turns game calls into analytics events and sends them through CYRARIXWrapper.invoke,
 * MktsLogManager or FNLogManager, passing results back with DoCallback. Event names go through a
 * configured rename map, and an event can be suppressed when its raw or renamed name is in the
 * exclusion list. onceTemporaryMap lets some events be sent by only one of two paths, the built-in
 * helpers or the generic hw_api_eventLog, whichever reaches them first. Day-based login events
 * read and write dates in a StorageHelper, so they fire only on listed day offsets since the first
 * recorded date. init must run before the logging methods, since it fills the map, the lists and
 * the storage.
 */
using System;
using System.Collections.Generic;

namespace CYRARIX
{
    public class HwLogImpl : FNPCAbsAdapter
    {
        /// <summary>
        /// Returns a new adapter. Until init runs, the helpers fall back to safe defaults:
        /// convert_event_name returns its input, no event is excluded, oncequickCheck passes every
        /// name, and storage reads return "" while writes are dropped.
        /// </summary>
        public static HwLogImpl Create()
        {
            HwLogImpl instance = new HwLogImpl();
            if (instance.ToString() == FNPCDD.DD("1VJwYaOEJe0fYA"))
            {
                instance.init(null);
                instance.afterInitFinish(null);

                instance.hw_api_eventLog(null);
                instance.hw_api_logEventLog(null);
                instance.hw_api_eventLogReal(null);


                instance.logSelectServer(null);

                instance.logCreateRole(null);
                instance.logRoleLevel(null);

                instance.func_logPayFinish(null);

                instance.hw_api_logRoleLoginLog(null);

                instance.logFinishGuiderEvent(null);
            }
            return instance;
        }



        /// <summary>
        /// Holds persisted first-seen and last-sent date strings. It is created only in init, so
        /// saveData and getData do nothing useful before then.
        /// </summary>
        private StorageHelper storageHelper;
        /// <summary>
        /// Names of built-in events to suppress. Each check tests both the raw and the renamed
        /// name, so either form can be listed.
        /// </summary>
        private List<string> _hwExcludeInnerEventLog;
        /// <summary>
        /// Maps raw event names to the names that are sent. A missing key or an empty value keeps
        /// the raw name.
        /// </summary>
        private Dictionary<string, string> convert_event_name_map = new Dictionary<string, string>();
        /// <summary>
        /// Role levels, as strings, on which logRoleLevelDaysMode sends. Matching is exact string
        /// equality, with no trimming.
        /// </summary>
        private List<string> deltaDayStrList = new List<string>();
        /// <summary>
        /// Maps a renamed event name to the path that claimed it, using the ONCE_TEMPORARY_MAP_
        /// constants. Names that are not keys here are never restricted.
        /// </summary>
        private Dictionary<string, int> onceTemporaryMap = new Dictionary<string, int>();

        /// <summary>
        /// Base storage keys. getloginDeltaDay appends two different suffixes to each, so the
        /// first-seen date and the last-sent date are stored apart.
        /// </summary>
        private static string loginDaysSaveKey = FNPCDD.DD("UuSmYLrCYA");
        private static string roleLoginDaysSaveKey = FNPCDD.DD("bV7XY59pYwhijLrHbfPQqVJIYaK");
        private static string selectServerSaveKey = FNPCDD.DD("bwJXYtPC5wJNqVJN5wrwY52hFA");



        /// <summary>
        /// Marks a name that no path has sent yet. The first oncequickCheck on it replaces this
        /// with the caller's flag.
        /// </summary>
        const int ONCE_TEMPORARY_MAP_NEED_SEND = 0;
        /// <summary>
        /// Flag passed by the built-in helpers such as logSelectServer, logCreateRole and
        /// func_logPayFinish.
        /// </summary>
        const int ONCE_TEMPORARY_MAP_IS_SENDED_NO_SEND = 1;
        /// <summary>
        /// Flag passed by the generic hw_api_eventLog path.
        /// </summary>
        const int ONCE_TEMPORARY_MAP_IS_SENDED_SEND = 2;



        /// <summary>
        /// Must precede every logging call. The rename map is loaded before onceTemporaryMap is
        /// filled because its keys are stored in renamed form, matching the renamed names that the
        /// senders later pass to oncequickCheck.
        /// </summary>
        public void init(FNParam param)
        {
            MktsLogManager.Instance.Init(param);
            _hwExcludeInnerEventLog = FNPCUtil.GetListFromParam(param, FNPCCommon.KEY_hwExcludeInnerEventLog);
            convert_event_name_map = FNPCUtil.GetDictionaryFromParam(param, FNPCCommon.KEY_hwEventNameConvertMap);
            deltaDayStrList = FNPCUtil.ParseList(param[FNPCCommon.KEY_hwLevelLogList]);

            onceTemporaryMap[convert_event_name(FNPCDD.DD("5wJNqVJN"))] = ONCE_TEMPORARY_MAP_NEED_SEND;
            onceTemporaryMap[convert_event_name(FNPCDD.DD(""))] = ONCE_TEMPORARY_MAP_NEED_SEND;
            onceTemporaryMap[convert_event_name(FNPCDD.DD("Au0hyajhaf0pUL5"))] = ONCE_TEMPORARY_MAP_NEED_SEND;
            onceTemporaryMap[convert_event_name(FNPCDD.DD(""))] = ONCE_TEMPORARY_MAP_NEED_SEND;

            // Storage is opened last. Nothing in init reads stored data, so the order among these
            // steps only matters for the rename map.
            storageHelper = new StorageHelper(FNPCDD.DD("6eqhqVJiqL9pYz"));
        }

        /// <summary>
        /// Sends the cumulative-login-days event unless it is excluded under its raw or renamed
        /// name. It uses device-wide keys with no suffix, so the day count is per install, not per
        /// role.
        /// </summary>
        public void afterInitFinish(FNParam param)
        {
            if (!isExcludeInnerEventLog(convert_event_name(FNPCDD.DD("5VJCYtHC6t7iafE"))) && !isExcludeInnerEventLog(FNPCDD.DD("5VJCYtHC6t7iafE")))
            {
                logRoleLoginLogDaysMode(param);
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("6tHvqxSoYtHKOn") + convert_event_name(FNPCDD.DD("5VJCYtHC6t7iafE")) + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEywY8OLJgyw9fYL5i"));
            }
        }




        /// <summary>
        /// A null name becomes "" so callers can run string methods on the result. A mapping to an
        /// empty string is ignored and the raw name is kept.
        /// </summary>
        private string convert_event_name(string eventName)
        {
            if (eventName != null && convert_event_name_map != null && convert_event_name_map.ContainsKey(eventName))
            {
                string convertEventName = convert_event_name_map[eventName];
                if (!string.IsNullOrEmpty(convertEventName))
                {
                    return convertEventName;
                }
            }
            if (eventName == null)
            {
                eventName = "";
            }
            return eventName;
        }
        private void saveData(string key, string val)
        {
            if (storageHelper != null)
            {
                storageHelper.Save(key, val);
            }
        }
        /// <summary>
        /// With no storage yet this returns "", not defaultVal. Every caller here passes "" as the
        /// default, so the two cases look the same.
        /// </summary>
        private string getData(string key, string defaultVal = "")
        {
            if (storageHelper != null)
            {
                return storageHelper.Get(key, defaultVal);
            }
            return "";
        }


        private bool isExcludeInnerEventLog(string eventName)
        {
            if (eventName != null && _hwExcludeInnerEventLog != null &&
                _hwExcludeInnerEventLog.Contains(eventName))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Decides whether apiFlag may send eventName. Suppose the name is mapped to 0 and
        /// logSelectServer calls with flag 1: the entry becomes 1 and the result is true. A later
        /// hw_api_eventLog call with flag 2 on that name then gets false, while further flag-1
        /// calls still get true.
        /// </summary>
        private bool oncequickCheck(string eventName, int apiFlag)
        {
            bool isOK = true;
            if (onceTemporaryMap.ContainsKey(eventName))
            {
                isOK = false;
                int val = onceTemporaryMap[eventName];
                if (val == ONCE_TEMPORARY_MAP_NEED_SEND)
                {
                    onceTemporaryMap[eventName] = apiFlag; val = apiFlag;
                }
                if (val == apiFlag)
                {
                    isOK = true;
                }
            }
            return isOK;
        }



        /// <summary>
        /// Alias that behaves exactly like hw_api_eventLog.
        /// </summary>
        public void hw_api_logEventLog(FNParam param)
        {
            hw_api_eventLog(param);
        }

        /// <summary>
        /// Generic event entry point. It sends only when the renamed name is not claimed by the
        /// built-in path. Otherwise it logs and reports code 1 through DoCallback, so the caller
        /// always gets a callback.
        /// </summary>
        public void hw_api_eventLog(FNParam param)
        {

            string hw_eventName = FNPCUtil.GetParamGuessKV(
                param,
                new string[] {
                FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA"),
                FNPCDD.DD("6eqmbLrNytfmUL78jaYhU8j3ytfh") });
            // The check runs on the renamed name because onceTemporaryMap keys are stored renamed.
            hw_eventName = convert_event_name(hw_eventName);
            if (oncequickCheck(hw_eventName, ONCE_TEMPORARY_MAP_IS_SENDED_SEND))
            {
                hw_api_eventLogReal(param);
            }
            else
            {
                string tmpStr = FNPCDD.DD("6eqmyaSvawJwYtHC1L78OePhUVAE") +
                    hw_eventName + FNPCDD.DD("OLPQUVPhUxgEyVJlyaJoYWSvqxSkyadEbwJiYxSvUMSvUVHhbMSQbLK");
                FNPCLog.Log(tmpStr);
                DoCallback(param, 1, tmpStr, new FNParam());
            }
        }

        // 上传埋点
        public void hw_api_eventLogReal(FNParam param)
        {

            string hw_eventName = FNPCUtil.GetParamGuessKV(
                param,
                new string[] {
                FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA"),
                FNPCDD.DD("6eqmbLrNytfmUL78jaYhU8j3ytfh") });
            string _event_name = FNPCUtil.GetParamGuessKV(param, new string[] { FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz") });
            if (IsEmpty(_event_name))
            {
                _event_name = hw_eventName;
            }

            // Renaming happens after the fallback above on purpose, so _event_name keeps the raw
            // name while the sent name is the mapped one.
            hw_eventName = convert_event_name(hw_eventName);

            // Works on a copy of param so that removing internal keys and the event-name key does
            // not change the caller's param, which DoCallback still receives.
            FNParam eventParamFNParam = new FNParam();
            eventParamFNParam.from(param);
            FNPCUtil.RemoveFNParamInnerKey(eventParamFNParam);
            Dictionary<String, String> eventParamMap = eventParamFNParam.getDictionary();
            if (eventParamMap.ContainsKey(FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")))
            {
                eventParamMap.Remove(FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA"));
            }
            // The result of MktsLogManager is passed straight to the caller through DoCallback.
            MktsLogManager.Instance.SendLog(
                hw_eventName,
                eventParamFNParam,
                (int code, string msg, string dataStr) =>
                {
                    DoCallback(param, code, msg, dataStr);
                },
                _event_name
                );

        }

        /// <summary>
        /// Handles two independent events. The first is sent on every allowed call. The second goes
        /// through logEventUploadSelectServer, which sends it only once per install. No DoCallback
        /// is made on any branch here.
        /// </summary>
        public void logSelectServer(FNParam param)
        {

            string event_name = FNPCDD.DD("5wJNqVJN");
            // The event is skipped when either its raw or its renamed form is excluded.
            if (!isExcludeInnerEventLog(event_name) && !isExcludeInnerEventLog(convert_event_name(event_name)))
            {
                string platformEventName = event_name;
                event_name = convert_event_name(event_name);
                if (oncequickCheck(event_name, ONCE_TEMPORARY_MAP_IS_SENDED_NO_SEND))
                {
                    string serverId = param[FNKey.KEY_serverId];
                    FNParam pp = new FNParam();
                    pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")] = event_name;
                    pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz")] = platformEventName;
                    pp[FNPCDD.DD("")] = serverId;
                    // The empty callback means the invoke result is dropped.
                    CYRARIXWrapper.invoke(FNPCDD.DD("6eqmyaSvawJwYtHC1L785VJQUn"), pp, (int code, string msg, string dataStr) =>
                    {
                    });
                }
                else
                {
                    FNPCLog.Log(FNPCDD.DD("UL785wJXYtPC5wJNqVJNOePhUVAE") + event_name + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEyVJlyaJoYWSvqxSkyadEbwJiYxSMFWShqVJiqxSQbLK"));
                }
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("UL785wJXYtPC5wJNqVJNOePhUVAE") + event_name + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEywY8OLJgyw9fYL5i"));
            }


            // This block repeats the exclusion and once checks for the second event on its own, so
            // suppressing one event does not suppress the other.
            string uploadSelectServerEventName = FNPCDD.DD("");
            if (!isExcludeInnerEventLog(uploadSelectServerEventName) && !isExcludeInnerEventLog(convert_event_name(uploadSelectServerEventName)))
            {
                uploadSelectServerEventName = convert_event_name(uploadSelectServerEventName);
                if (oncequickCheck(uploadSelectServerEventName, ONCE_TEMPORARY_MAP_IS_SENDED_NO_SEND))
                {
                    logEventUploadSelectServer(param);
                }
                else
                {
                    FNPCLog.Log(FNPCDD.DD("UL785wJXYtPC5wJNqVJNOePhUVAE") + uploadSelectServerEventName + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEyVJlyaJoYWSvqxSkyadEbwJiYxSMFWShqVJiqxSQbLK"));
                }
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("UL785wJXYtPC5wJNqVJNOePhUVAE") + uploadSelectServerEventName + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEywY8OLJgyw9fYL5i"));
            }

        }

        /// <summary>
        /// Sends the role-creation event with the server, role id and role name read from param.
        /// Like logSelectServer, it gives no callback to the caller.
        /// </summary>
        public void logCreateRole(FNParam param)
        {

            string event_name = FNPCDD.DD("Au0hyajhaf0pUL5");
            if (!isExcludeInnerEventLog(event_name) && !isExcludeInnerEventLog(convert_event_name(event_name)))
            {
                string platformEventName = event_name;
                event_name = convert_event_name(event_name);
                if (oncequickCheck(event_name, ONCE_TEMPORARY_MAP_IS_SENDED_NO_SEND))
                {
                    string roleId = param[FNKey.KEY_roleId];
                    string roleName = param[FNKey.KEY_roleName];
                    string serverId = param[FNKey.KEY_serverId];
                    FNParam pp = new FNParam();
                    pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")] = event_name;
                    pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz")] = platformEventName;
                    pp[FNPCDD.DD("")] = serverId;
                    pp[FNPCDD.DD("bV7XYthK")] = roleId;
                    pp[FNPCDD.DD("bV7XYtHQUt5")] = roleName;
                    CYRARIXWrapper.invoke(FNPCDD.DD("6eqmyaSvawJwYtHC1L785VJQUn"), pp, (int code, string msg, string dataStr) =>
                    {
                    });
                }
                else
                {
                    FNPCLog.Log(FNPCDD.DD("UL78Au0hyajh5V7XYWSoYtHKOn") + event_name + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEyVJlyaJoYWSvqxSkyadEbwJiYxSMFWShqVJiqxSQbLK"));
                }
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("UL78Au0hyajh5V7XYWSoYtHKOn") + event_name + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEywY8OLJgyw9fYL5i"));
            }
        }

        // 角色升级
        public void logRoleLevel(FNParam param)
        {

            string event_name = FNPCDD.DD("ULJwYt9m0tA");
            if (!isExcludeInnerEventLog(event_name) && !isExcludeInnerEventLog(convert_event_name(event_name)))
            {
                logRoleLevelDaysMode(param);
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("") + convert_event_name(event_name) + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEywY8OLJgyw9fYL5i"));
            }

        }

        /// <summary>
        /// Payment event. Unlike the other built-in helpers, it forwards the invoke result and also
        /// reports code 1 when the name is claimed by the generic path. When the event is excluded,
        /// it only logs and gives no callback.
        /// </summary>
        public void func_logPayFinish(FNParam param)
        {

            string event_name = FNPCDD.DD("");
            if (!isExcludeInnerEventLog(event_name) && !isExcludeInnerEventLog(convert_event_name(event_name)))
            {
                string platformEventName = event_name;
                event_name = convert_event_name(event_name);
                if (oncequickCheck(event_name, ONCE_TEMPORARY_MAP_IS_SENDED_NO_SEND))
                {
                    string purchaseType = param[FNPCDD.DD("bLrNytfmbLrHawfpUVJH")];//支付方式
                    if (string.IsNullOrEmpty(purchaseType))
                    {
                        // Fallback that reads the value from a nested FNParam stored in param.
                        // This lookup requires that nested value to be present and to be an
                        // FNParam.
                        purchaseType = ((FNParam)param[FNPCDD.DD("bLrNytfmbLrHauSNUwjfyujvUVYp")])[FNPCDD.DD("be0vyw5")];//支付方式
                    }
                    FNParam eventFNParam = new FNParam();
                    eventFNParam[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")] = event_name;
                    eventFNParam[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz")] = platformEventName;
                    eventFNParam[FNPCDD.DD("yw7iqVJNbwhpUh7wyt9fYA")] = purchaseType;
                    eventFNParam[FNPCDD.DD("")] = param[FNKey.KEY_serverId];
                    eventFNParam[FNPCDD.DD("yuJNbVJiyuK")] = param[FNPCDD.DD("bLrNytfmbLrHawPfb80hUVPHyw7KYA")];
                    CYRARIXWrapper.invoke(FNPCDD.DD("6eqmyaSvawJwYtHC1L785VJQUn"), eventFNParam, (int code, string msg, string dataStr) =>
                    {
                        DoCallback(param, code, msg, dataStr);
                    });
                }
                else
                {
                    string tmpStr = FNPCDD.DD("Y8Jiyf7XUwqAyahL6tHvbwEEbwJiYxn") + event_name + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEyVJlyaJoYWSvqxSkyadEbwJiYxSMFWShqVJiqxSQbLK");
                    FNPCLog.Log(tmpStr);
                    DoCallback(param, 1, tmpStr, new FNParam());
                }
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("Y8Jiyf7XUwqAyahL6tHvbwEEbwJiYxn") + event_name + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEywY8OLJgyw9fYL5i"));
            }

        }
        // 发送点击完成新手引导的事件
        public void logFinishGuiderEvent(FNParam param)
        {
            FNParam tmpParam = new FNParam();
            tmpParam[FNPCDD.DD("qthK")] = FNGlobalData.GetFromParamOrGlobal(param, FNKey.KEY_uid);
            tmpParam[FNPCDD.DD("qaPhbVHQUt5")] = FNGlobalData.GetFromParamOrGlobal(param, FNKey.KEY_userName);
            tmpParam[FNPCDD.DD("bV7XYthK")] = FNGlobalData.GetFromParamOrGlobal(param, FNKey.KEY_roleId);
            tmpParam[FNPCDD.DD("bV7XYtHQUt5")] = FNGlobalData.GetFromParamOrGlobal(param, FNKey.KEY_roleName);
            tmpParam[FNPCDD.DD("")] = FNGlobalData.GetFromParamOrGlobal(param, FNKey.KEY_serverId);
            tmpParam[FNPCDD.DD("bwJNqVJNUVr2YA")] = FNGlobalData.GetFromParamOrGlobal(param, FNKey.KEY_serverName);
            string fb_eventName = FNPCDD.DD("");
            FNLogManager.Instance.SendLog(
                tmpParam,
                fb_eventName,
                (int code, string msg, string dataStr) =>
                {
                    DoCallback(param, code, msg, dataStr);
                }

                );

        }

        // 用户角色登录日志
        public void hw_api_logRoleLoginLog(FNParam param)
        {

            string event_name = FNPCDD.DD("tRjm5VJCythiYtA");
            if (!isExcludeInnerEventLog(event_name) && !isExcludeInnerEventLog(convert_event_name(event_name)))
            {
                logRoleLoginLogRoleDaysMode(param);
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("Y8Jiyf7XUwqAyahL6tHvbwEEbwJiYxn") + convert_event_name(event_name) + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEywY8OLJgyw9fYL5i"));
            }

        }



        /// <summary>
        /// The two suffixes keep a base key's first-seen date and its last-sent date under separate
        /// storage entries.
        /// </summary>
        private static string getLogOnceSaveKey(string baseKey)
        {
            return baseKey + FNPCDD.DD("awy");
        }
        private static string getLogOnceSaveTimeWithDaysKey(string baseKey)
        {
            return baseKey + FNPCDD.DD("aud");
        }



        /*
            累计登陆日志
        */
        private void logRoleLoginLogDaysMode(FNParam param)
        {
            string[] sendInDays = new string[] { FNPCDD.DD("dA"), FNPCDD.DD("dE"), FNPCDD.DD("dz"), FNPCDD.DD("Pn"), FNPCDD.DD("PA"), FNPCDD.DD("PE"), FNPCDD.DD("Pz"), FNPCDD.DD("d1A") };
            int curDeltaDay;
            // day is over 0 when today's offset is listed and has not been handled today. It is -2
            // when today was already marked, and -1 when today's offset is not listed.
            int day = getloginDeltaDay(loginDaysSaveKey, sendInDays, out curDeltaDay);
            string event_name = FNPCDD.DD("5VJCYtHC6t7iafE");

            string platformEventName = convert_event_name(event_name);
            if (day > 0)
            {
                FNParam pp = new FNParam();

                // Chooses the placeholder to replace. The first key is used if the renamed name
                // contains it, otherwise the second. For example, with day = 7, every occurrence
                // of that key, in its own case or in lower case, becomes "7" in both the sent name
                // and the platform name.
                string key = FNPCDD.DD("0tA");
                if (!platformEventName.Contains(key))
                {
                    key = FNPCDD.DD("tn");
                }
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")] = platformEventName.Replace(key, day.ToString() ?? "").Replace(key.ToLower(), day.ToString() ?? "");
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz")] = event_name.Replace(key, day.ToString() ?? "").Replace(key.ToLower(), day.ToString() ?? "");
                FNPCLog.Log(FNPCDD.DD("") + pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")]);
                CYRARIXWrapper.invoke(FNPCDD.DD("6eqmyaSvawJwYtHC1L785VJQUn"), pp, (int code, string msg, string dataStr) =>
                {

                });
            }
            else
            {
                // -2 means today's date string is already stored as sent. Any other value here
                // means curDeltaDay is not in the list.
                if (day == -2)
                {
                    FNPCLog.Log(FNPCDD.DD("") + platformEventName + FNPCDD.DD("OLPQUVPhUxzEqL7KyaKE6LroOePhUVA"));
                }
                else
                {
                    FNPCLog.Log(FNPCDD.DD("") + platformEventName + FNPCDD.DD("OLPQUVPhUxzEyuJNOLjhUejQjLrHOLhoOn") + curDeltaDay.ToString() + FNPCDD.DD("IxSiUuAE6tgEbwJiYxSKyaho"));
                }
            }
        }

        /*
            角色等级日志
        */
        private void logRoleLevelDaysMode(FNParam param)
        {

            string event_name = FNPCDD.DD("ULJwYt9m0tA");

            string platformEventName = convert_event_name(event_name);

            string roleLevel = param[FNKey.KEY_roleLevel];
            string serverId = param[FNKey.KEY_serverId];


            // A null or unlisted level goes to the else branch, so nothing is sent for levels
            // missing from the configured list.
            if (deltaDayStrList.Contains(roleLevel))
            {


                FNParam pp = new FNParam();

                string key = FNPCDD.DD("0tA");
                if (!platformEventName.Contains(key))
                {
                    key = FNPCDD.DD("tn");
                }
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")] = platformEventName.Replace(key, roleLevel ?? "").Replace(key.ToLower(), roleLevel ?? "");
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz")] = event_name.Replace(key, roleLevel ?? "").Replace(key.ToLower(), roleLevel ?? "");
                pp[FNPCDD.DD("ULJwYtz")] = roleLevel;
                pp[FNPCDD.DD("")] = serverId;
                FNPCLog.Log(FNPCDD.DD("bujQb8AEbwJiYxn") + pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")]);
                CYRARIXWrapper.invoke(FNPCDD.DD("6eqmyaSvawJwYtHC1L785VJQUn"), pp, (int code, string msg, string dataStr) =>
                {
                    DoCallback(param, code, msg, dataStr);
                });
            }
            else
            {
                FNPCLog.Log(FNPCDD.DD("bwJiYxn") + convert_event_name(platformEventName) + FNPCDD.DD("OLJwYtHCOLPQUVPhUxzEbV7XY59hqVJXOLhoUMqCOLhiOL9vbuAi"));
            }

        }



        /// <summary>
        /// Like logRoleLoginLogDaysMode, but the storage keys carry a suffix taken from param or
        /// global data under a platform key or the role id key. Each such value therefore keeps its
        /// own first-seen and last-sent dates, and both outcomes reach DoCallback.
        /// </summary>
        private void logRoleLoginLogRoleDaysMode(FNParam param)
        {

            string[] sendInDays = new string[] { FNPCDD.DD("dA"), FNPCDD.DD("dz"), FNPCDD.DD("Pz") };
            string serverId = FNGlobalData.GetFromParamOrGlobalGuess(param, new string[] { FNPCDD.DD("6eqmbLrNytfmUL78au0pULJ0Yn"), FNKey.KEY_roleId });

            int curDeltaDay;
            // A null suffix from the lookup is turned into "" inside getloginDeltaDay, which then
            // shares the unsuffixed keys.
            int day = getloginDeltaDay(roleLoginDaysSaveKey, sendInDays, out curDeltaDay, serverId);

            string event_name = FNPCDD.DD("tRjm5VJCythiYtA");

            string hw_event_name = convert_event_name(event_name);

            if (day > 0)
            {
                FNParam pp = new FNParam();

                string key = FNPCDD.DD("0tA");
                if (!hw_event_name.Contains(key))
                {
                    key = FNPCDD.DD("tn");
                }
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")] = hw_event_name.Replace(key, day.ToString() ?? "").Replace(key.ToLower(), day.ToString() ?? "");
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz")] = event_name.Replace(key, day.ToString() ?? "").Replace(key.ToLower(), day.ToString() ?? "");
                pp[FNPCDD.DD("bV7XYthK")] = param[FNPCDD.DD("6eqmbLrNytfmUL78au0pULJ0Yn")];
                pp[FNPCDD.DD("bV7XYtHQUt5")] = param[FNPCDD.DD("6eqmbLrNytfmUL78au0pULJ3ytfh")];
                FNPCLog.Log(FNPCDD.DD("bujQb8AEbwJiYxn") + pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")]);
                CYRARIXWrapper.invoke(FNPCDD.DD("6eqmyaSvawJwYtHC1L785VJQUn"), pp, (int code, string msg, string dataStr) =>
                {
                    DoCallback(param, code, msg, dataStr);
                });
            }
            else
            {
                string tmpStr = FNPCDD.DD("bwJiYxn") + hw_event_name + FNPCDD.DD("OLPQUVPhUxzEyuJNOLjhUejQjLrHOLhoOn") + curDeltaDay.ToString() + FNPCDD.DD("IxSiUuAE6tgEbwJiYxSKyaho");
                // The -2 message replaces the default not-in-list message, since the stored date
                // already matches today.
                if (day == -2)
                {
                    tmpStr = FNPCDD.DD("bwJiYxn") + hw_event_name + FNPCDD.DD("OLPQUVPhUxzEqL7KyaKE6LroOePhUVA");
                }
                FNPCLog.Log(tmpStr);
                DoCallback(param, 1, tmpStr, new FNParam());
            }
        }



        /// <summary>
        /// Sends the event only when no first date is stored under the select-server once key.
        /// Later calls report code 1 with the stored date.
        /// </summary>
        private void logEventUploadSelectServer(FNParam param)
        {
            string saveKey = getLogOnceSaveKey(selectServerSaveKey);
            string firstTimeStr = getData(saveKey, "");
            if (string.IsNullOrEmpty(firstTimeStr))
            {
                string nowTimeStr = GetNowDateTimeStr();
                // The date is saved before invoke, so a failed send is not retried on a later
                // call.
                saveData(saveKey, nowTimeStr);
                string event_name = FNPCDD.DD("");
                FNParam pp = new FNParam();
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")] = convert_event_name(event_name);
                pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YJ0Qqz")] = event_name;
                pp[FNPCDD.DD("")] = param[FNKey.KEY_serverId];
                FNPCLog.Log(FNPCDD.DD("bujQb8AEbwJiYxn") + pp[FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA")]);
                CYRARIXWrapper.invoke(FNPCDD.DD("6eqmyaSvawJwYtHC1L785VJQUn"), pp, (int code, string msg, string dataStr) =>
                {
                    DoCallback(param, code, msg, dataStr);
                });
            }
            else
            {
                string hw_event_name = convert_event_name(FNPCDD.DD(""));
                string tmpStr = FNPCDD.DD("bwJiYxn") + hw_event_name + FNPCDD.DD("OLPQUVPhUxzE") + firstTimeStr + FNPCDD.DD("OLQQbNSoYtHC");
                FNPCLog.Log(tmpStr);
                DoCallback(param, 1, tmpStr, new FNParam());
            }
        }





        /// <summary>
        /// Returns the day offset to send, or -2 when today was already marked, or -1 otherwise.
        /// curDeltaDay is always set. Today is marked only when an offset matches or the list is
        /// null or empty. So an unmatched day returns -1 again on every call that day, while a
        /// matched one returns -2 on repeat calls.
        /// </summary>
        private int getloginDeltaDay(string baseKey, string[] sendInDays, out int curDeltaDay, string saveKeySuffix = "")
        {
            if (saveKeySuffix == null)
            {
                saveKeySuffix = "";
            }
            string againDateTimeKey = getLogOnceSaveTimeWithDaysKey(baseKey) + saveKeySuffix;
            string firstStartDateTimeKey = getLogOnceSaveKey(baseKey) + saveKeySuffix;

            string nowTimeStr = GetNowDateTimeStr();

            string preloginDataCurTimeStr = getData(againDateTimeKey, "");

            // Dates are compared as formatted strings, so "today" means equal output from
            // GetNowDateTimeStr.
            if (preloginDataCurTimeStr != nowTimeStr)
            {
                // On the first ever call this stores the current date and yields 0.
                int deltaDay = getCurDeltadayAndSaveFirstLoginTimeIf(firstStartDateTimeKey);
                if (sendInDays != null && sendInDays.Length != 0)
                {
                    foreach (string s in sendInDays)
                    {
                        // List entries are trimmed before matching, so " 3" matches an offset of
                        // 3.
                        if (deltaDay.ToString() == s.Trim())
                        {
                            saveData(againDateTimeKey, nowTimeStr);
                            curDeltaDay = deltaDay;
                            return deltaDay;//条件符合才发登陆日志
                        }
                    }
                }
                else
                {
                    // A null or empty list means every new date is reported and marked.
                    saveData(againDateTimeKey, nowTimeStr);
                    curDeltaDay = deltaDay;
                    return deltaDay;
                }
                curDeltaDay = deltaDay;

            }
            else
            {
                curDeltaDay = 0;
                FNPCLog.Log(FNPCDD.DD("") + nowTimeStr + FNPCDD.DD("") + preloginDataCurTimeStr);
                return -2;
            }

            return -1;
        }



        /// <summary>
        /// Formats the current time, trying local time first and UTC if that throws. If formatting
        /// fails in both, it builds a year-month-day string by hand, such as year 5, month 3, day 9
        /// giving "00050309".
        /// </summary>
        public static string GetNowDateTimeStr()
        {
            DateTime result;
            try
            {
                result = DateTime.Now;//计算按照时区走，不按照绝对计算
                return result.ToString(FNPCDD.DD("FahHF5fPYLA"));
            }
            catch (Exception)
            {
                //不处理
            }
            try
            {
                result = DateTime.UtcNow;
                return result.ToString(FNPCDD.DD("FahHF5fPYLA"));
            }
            catch (Exception)
            {
                //不处理
            }
            // A default DateTime is kept if both clock reads fail.
            result = new DateTime();
            try
            {
                result = DateTime.Now;
            }
            catch (Exception)
            {
                try
                {
                    result = DateTime.UtcNow;
                }
                catch (Exception)
                {   //不处理
                }
            }
            return result.Year.ToString().PadLeft(4, '0') + result.Month.ToString().PadLeft(2, '0') + result.Day.ToString().PadLeft(2, '0');
        }
        //
        //保存第一次登录时间
        //
        private int getCurDeltadayAndSaveFirstLoginTimeIf(string saveKey)
        {
            string firstStartTimeDataK = getData(saveKey, "");
            string nowTimeStr = GetNowDateTimeStr();
            if (string.IsNullOrEmpty(firstStartTimeDataK))
            {
                saveData(saveKey, nowTimeStr);
            }
            else
            {
                DateTime firstStartTimeDate = default(DateTime), currentDate = default(DateTime);
                try
                {
                    // The invariant culture is tried first, then the current culture. If both
                    // fail, the error is logged and the subtraction uses whatever dates were
                    // assigned, with default(DateTime) for those that were never parsed.
                    firstStartTimeDate = DateTime.ParseExact(firstStartTimeDataK, FNPCDD.DD("FahHF5fPYLA"), System.Globalization.CultureInfo.InvariantCulture);
                    currentDate = DateTime.ParseExact(nowTimeStr, FNPCDD.DD("FahHF5fPYLA"), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception) //System.Globalization.CultureInfo.InvariantCulture 某些时候无法进行解析的补动
                {
                    try
                    {
                        firstStartTimeDate = DateTime.ParseExact(firstStartTimeDataK, FNPCDD.DD("FahHF5fPYLA"), System.Globalization.CultureInfo.CurrentCulture);
                        currentDate = DateTime.ParseExact(nowTimeStr, FNPCDD.DD("FahHF5fPYLA"), System.Globalization.CultureInfo.CurrentCulture);
                    }
                    catch (Exception oo)
                    {
                        FNPCLog.LogAlways(FNPCDD.DD("") + oo.GetType()?.ToString() + FNPCDD.DD("Ixn") + oo.Message);
                    }
                }

                TimeSpan date = currentDate.Subtract(firstStartTimeDate);
                return date.Days;

            }

            return 0;

        }



    }
}
