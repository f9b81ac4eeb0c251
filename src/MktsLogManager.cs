/*
 * Routes event logs to two places: an HTTP marketing endpoint and a launcher window reached
 * through the Win32 WM_COPYDATA message. Init reads the endpoint URL, two per-source conversion-id
 * maps and six filter lists from configuration. SendLog applies those filters in a fixed order to
 * choose the destinations. SendLogToMkts then builds a query from FNGlobalData and issues a GET,
 * while SendLogToLauncher serializes the event to JSON and SendTextToLauncher posts it to the
 * window named in FNGlobalData. Launcher sends return null on success and an error string
 * otherwise. Before Init, the lists are null and the maps empty, so every event goes to both
 * destinations.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace CYRARIX
{
    public class MktsLogManager : FNAbsSingleton<MktsLogManager>
    {
        /// <summary>
        /// Stays the built-in default until Init replaces it.
        /// </summary>
        private string MKTS_URL = FNPCCommon.DEFAULT_MKTS_URL;

        /// <summary>
        /// A null list applies no filter. A Just list only adds its effect on a match, while an
        /// Include list with entries turns off every event it does not contain.
        /// </summary>
        private List<String> _hwJustMktsLog;
        private List<String> _hwIncludeMktsLog;
        private List<String> _hwExcludeMktsLog;

        private List<String> _hwJustLauncherLog;
        private List<String> _hwIncludeLauncherLog;
        private List<String> _hwExcludeLauncherLog;

        /// <summary>
        /// Maps an event name to a conversion id, one map for each traffic source; GetConversionId
        /// chooses the map by utm source.
        /// </summary>
        private Dictionary<String, String> _hwConversionIdMap = new Dictionary<String, String>();
        private Dictionary<String, String> _hwTwitterConvIdMap = new Dictionary<String, String>();


        /// <summary>
        /// Unicode variant, so the window title is matched as a UTF-16 string.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        
        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT that WM_COPYDATA carries. lpData is marshalled as a
        /// null-terminated single-byte string.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData; //这个成员主要是留给进程来处理时使用的
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
            //lpData表示是指向要传递的数据。
            //假如要发送指定类型的数据的话，需要使用MarshalAs属性。具体的UnmanagedType根据你的数据类型定
        }

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// Win32 message id of WM_COPYDATA.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        public void Init(FNParam param)
        {
            // The URL may sit under any key that GetParamGuessKV checks; an empty result restores
            // the default.
            MKTS_URL = FNPCUtil.GetParamGuessKV(param, FNPCCommon.KEY_hwMktsUrl);
            if(string.IsNullOrEmpty(MKTS_URL))
            {
                MKTS_URL = FNPCCommon.DEFAULT_MKTS_URL;
            }
            
            _hwConversionIdMap = FNPCUtil.GetDictionaryFromParam(param, FNPCCommon.KEY_hwConversionIdMap);
            _hwTwitterConvIdMap = FNPCUtil.GetDictionaryFromParam(param, FNPCCommon.KEY_hwTwitterConvIdMap);

            _hwJustMktsLog = FNPCUtil.GetListFromParam(param, FNPCCommon.KEY_hwJustMktsLog);
            _hwIncludeMktsLog = FNPCUtil.GetListFromParam(param, FNPCCommon.KEY_hwIncludeMktsLog);
            _hwExcludeMktsLog = FNPCUtil.GetListFromParam(param, FNPCCommon.KEY_hwExcludeMktsLog);

            _hwJustLauncherLog = FNPCUtil.GetListFromParam(param, FNPCCommon.KEY_hwJustLauncherLog);
            _hwIncludeLauncherLog = FNPCUtil.GetListFromParam(param, FNPCCommon.KEY_hwIncludeLauncherLog);
            _hwExcludeLauncherLog = FNPCUtil.GetListFromParam(param, FNPCCommon.KEY_hwExcludeLauncherLog);
        }

        /// <summary>
        /// Rules apply in a fixed order, and a later rule overrides an earlier one. An event
        /// matches a list when either eventName or eventNameRaw is in it. Example: an event in
        /// _hwJustMktsLog and _hwIncludeLauncherLog first gets Mkts on and launcher off. The
        /// include-launcher rule then turns the launcher back on, so the event goes to both.
        /// </summary>
        public void SendLog(string eventName, FNParam extKv, FNBack back, String eventNameRaw = "")
        {
            // A null raw name is made empty, so the lookups and the Mkts call below always get a
            // string.
            if (eventNameRaw == null)
                eventNameRaw = "";

            bool isSendToMkts = true;
            bool isSendToLauncher = true;
            if(_hwJustMktsLog != null)
            {
                //仅限指定事件发送到Mkts
                if (_hwJustMktsLog.Contains(eventName) || _hwJustMktsLog.Contains(eventNameRaw))
                {
                    isSendToMkts = true;
                    isSendToLauncher = false;
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSXUwbXOLvfbuAEUt2CbokE") + eventName);
                }
            }
            if(_hwIncludeMktsLog != null && _hwIncludeMktsLog.Count > 0)
            {
                //指定事件发送到Mkts
                if (_hwIncludeMktsLog.Contains(eventName) || _hwIncludeMktsLog.Contains(eventNameRaw))
                {
                    isSendToMkts = true;
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSXUwbXOLhiyw9fYL5EUt2CbokE") + eventName);
                }
                else
                {
                    isSendToMkts = false;
                    FNPCLog.Log(FNPCDD.DD("") + eventName);
                }
            }
            if (_hwExcludeMktsLog != null)
            {
                //排除指定事件发送到mkts
                if (_hwExcludeMktsLog.Contains(eventName) || _hwExcludeMktsLog.Contains(eventNameRaw))
                {
                    isSendToMkts = false;
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSXUwbXOLJgyw9fYL5EUt2CbokE") + eventName);
                }
            }

            
            if(_hwJustLauncherLog != null)
            {
                //仅限指定事件发送到Launcher
                if (_hwJustLauncherLog.Contains(eventName) || _hwJustLauncherLog.Contains(eventNameRaw))
                {
                    isSendToMkts = false;
                    isSendToLauncher = true;
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSXUwbXOLvfbuAEULrfUVPkYaOsOn") + eventName);
                }

            }
            if(_hwIncludeLauncherLog != null && _hwIncludeLauncherLog.Count > 0)
            {
                //指定事件发送到Launcher
                if (_hwIncludeLauncherLog.Contains(eventName) || _hwIncludeLauncherLog.Contains(eventNameRaw))
                {
                    isSendToLauncher = true;
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSXUwbXOLhiyw9fYL5EULrfUVPkYaOsOn") + eventName);
                }
                else
                {
                    isSendToLauncher = false;
                    FNPCLog.Log(FNPCDD.DD("") + eventName);
                }
            }
            if (_hwExcludeLauncherLog != null)
            {
                //排除指定事件发送到Launcher
                if (_hwExcludeLauncherLog.Contains(eventName) || _hwExcludeLauncherLog.Contains(eventNameRaw))
                {
                    isSendToLauncher = false;
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSXUwbXOLJgyw9fYL5EULrfUVPkYaOsOn") + eventName);
                }
            }

            // The launcher send happens first, and its error string is ignored here.
            if(isSendToLauncher)
            {
                SendLogToLauncher(eventName, extKv);
            }

            if(isSendToMkts)
            {
                SendLogToMkts(eventName, extKv, back, eventNameRaw);
            }
            else
            {
                // An event kept from Mkts still reports code 1 to back at once, so callers always
                // get an answer.
                if (back != null)
                    back(1, FNPCDD.DD("buijKrynaK3QU8mYKLmnZS") + eventName, new FNParam());
            }
        }
        

        public void SendLogToMkts(string eventName, FNParam extKv, FNBack back, String eventNameRaw = "")
        {
            string source = FNGlobalData.Get(FNPCCommon.KEY_utm_source);
            // The conversion id is looked up by eventName first, then by the raw name when the
            // first lookup gives nothing.
            string conversionId = GetConversionId(source, eventName);
            if (string.IsNullOrEmpty(conversionId))
            {
                conversionId = GetConversionId(source, eventNameRaw);
            }

            FNParam conversion_param = new FNParam();
            conversion_param[FNPCDD.DD("yw7iqVJNbwhpUh7wyt9fYA")] = "";
            conversion_param[FNPCDD.DD("yuJNbVJiyuK")] = "";
            conversion_param[FNPCDD.DD("bid8Ut7PqZJ")] = conversionId;
            // extKv is merged in after the three preset keys are set.
            conversion_param.from(extKv);


            FNParam queryParam = new FNParam();
            queryParam[FNPCDD.DD("YwhK")] = FNGlobalData.Get(FNKey.KEY_fngid);
            queryParam[FNPCDD.DD("yaSzawhK")] = FNGlobalData.Get(FNKey.KEY_projectId);
            queryParam[FNPCDD.DD("iq4GUPmYKYhK")] = FNGlobalData.Get(FNPCCommon.KEY_advertising_id);
            queryParam[FNPCDD.DD("qaj2auPpqa0lYA")] = source;
            queryParam[FNPCDD.DD("qaj2awPQUaSQ6tqi")] = FNGlobalData.Get(FNPCCommon.KEY_utm_campaign);
            queryParam[FNPCDD.DD("YaYhU8jmUVr2YA")] = eventName;
            // The event time is the server clock in seconds from FNPCTimeManager, not the local
            // clock.
            queryParam[FNPCDD.DD("YaYhU8jmqLh2YA")] = FNAbsSingleton<FNPCTimeManager>.Instance.GetServerSeconds().ToString();
            queryParam[FNPCDD.DD("bwhn")] = conversion_param.toJson();

            queryParam[FNPCDD.DD("UuPvYn")] = FNGlobalData.Get(FNKey.KEY_osId);
            queryParam[FNPCDD.DD("Uud")] = FNGlobalData.Get(FNKey.KEY_os);
            queryParam[FNPCDD.DD("UuPwYaO")] = FNGlobalData.Get(FNKey.KEY_osVersion);
            queryParam[FNPCDD.DD("YLhK")] = FNGlobalData.Get(FNKey.KEY_deviceId);
            queryParam[FNPCDD.DD("beA")] = FNGlobalData.Get(FNKey.KEY_fnpid);
            queryParam[FNPCDD.DD("yaSzqVJN")] = FNGlobalData.Get(FNKey.KEY_appVersion);
            queryParam[FNPCDD.DD("bwj4qVJN")] = FNGlobalData.Get(FNKey.KEY_sdkVersion);
            queryParam[FNPCDD.DD("YLJw")] = FNGlobalData.Get(FNKey.KEY_deviceName);
            queryParam[FNPCDD.DD("YLJwqehzYA")] = FNGlobalData.Get(FNKey.KEY_deviceType);
            queryParam[FNPCDD.DD("bwPNYtJi")] = FNGlobalData.Get(FNKey.KEY_screen);
            queryParam[FNPCDD.DD("ywhK")] = FNGlobalData.Get(FNKey.KEY_cid, "");
            queryParam[FNPCDD.DD("UwhK")] = FNGlobalData.Get(FNKey.KEY_oid, "");
            queryParam[FNPCDD.DD("ythK")] = FNGlobalData.Get(FNKey.KEY_aid, "");
            queryParam[FNPCDD.DD("bVhK")] = FNGlobalData.Get(FNKey.KEY_rid);

            // Success needs transport code 1 and a body code of 200. Any other body code, or a
            // non-numeric one read as -999, gives -1 with the body message or a built message. A
            // transport failure passes its own code and message through unchanged.
            FNPCNetWrapper.Get(MKTS_URL, queryParam, (code, msg, text) =>
            {
                int code_mkts_net = code;
                string msg_mkts_net = msg;
                if (code == 1)
                {
                    FNParam param_net = text;
                    int nbcode = param_net.get(FNPCDD.DD("yw7KYA"), -999);
                    if (nbcode == 200)
                    {
                        code_mkts_net = 1;
                        msg_mkts_net = param_net.get(FNPCDD.DD("UaP8"), msg);
                    }
                    else
                    {
                        code_mkts_net = -1;
                        msg_mkts_net = param_net.get(FNPCDD.DD("UaP8"), FNPCDD.DD("yw7KY1kE") + nbcode + FNPCDD.DD("Ixn") + msg);
                    }
                }

                if (back != null)
                    back(code_mkts_net, msg_mkts_net, new FNParam());
            });
        }

        /// <summary>
        /// The source is lowercased before it is compared, but eventName must match a map key
        /// exactly. A null source, an unknown source or a missing key gives an empty string.
        /// </summary>
        public string GetConversionId(string source, string eventName)
        {
            if (source != null)
            {
                if (source.ToLower().Equals(FNPCCommon.KEY_google))
                {
                    if (eventName != null && _hwConversionIdMap != null && _hwConversionIdMap.ContainsKey(eventName))
                        return _hwConversionIdMap[eventName];
                }
                else if (source.ToLower().Equals(FNPCCommon.KEY_twitter))
                {
                    if (eventName != null && _hwTwitterConvIdMap != null && _hwTwitterConvIdMap.ContainsKey(eventName))
                        return _hwTwitterConvIdMap[eventName];
                }
            }
            return "";
        }

        public string SendLogToLauncher(string eventName, FNParam extKv)
        {
            // Inner keys are stripped from a new FNParam rather than from extKv. The cleaned data
            // is stored as a JSON string inside the outer JSON object.
            FNParam extKv_copy = new FNParam();
            extKv_copy.from(extKv);
            //由于传递到Launcher时清除内部key
            FNPCUtil.RemoveFNParamInnerKey(extKv_copy);
            string extKv_copy_json = extKv_copy.toJson();
            // The target window title comes from FNGlobalData, so nothing reaches the launcher
            // until that key is set.
            String windowName = FNGlobalData.Get(FNPCCommon.KEY_windowName);
            
            FNParam param = new FNParam();
            param[FNPCDD.DD("YaYhU8jmUVr2YA")] = eventName;
            param[FNPCDD.DD("bwhn")] = extKv_copy_json;
            FNPCUtil.RemoveFNParamInnerKey(param);

            string info = param.toJson();
            return SendTextToLauncher(windowName, info);
        }

        /// <summary>
        /// Returns null when the message was sent. It returns an error string when the window name
        /// is empty or no window has that title.
        /// </summary>
        public string SendTextToLauncher(string windowName, String text)
        {
            if(text == null) text = "";

            //如果窗口名字不为空，进行通知
            if (!string.IsNullOrEmpty(windowName))
            {
                IntPtr hWnd = FindWindow(null, windowName); //查找到windowName指定的窗口的句柄  
                if (hWnd != IntPtr.Zero)
                {
                    // cbData is the UTF-8 byte count plus one for the terminating null: "abc"
                    // gives 4, and each Chinese character adds 3 bytes.
                    int len = Encoding.UTF8.GetBytes(text).Length;
                    
                    COPYDATASTRUCT myCDS;
                    myCDS.dwData = IntPtr.Zero;
                    myCDS.cbData = len + 1;
                    myCDS.lpData = text;
                    // SendMessage is synchronous: it blocks until the launcher's window procedure
                    // has handled the message. Its result is only logged, and null is returned
                    // whatever it is.
                    int result = SendMessage(hWnd, WM_COPYDATA, 0, ref myCDS);  // 调用发送  windows消息函数  
                    
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSCUNSXyaJiywQhbMSKUwHhOxC+On") + result + FNPCDD.DD("Ixn") + text);
                    return null;
                }
                else
                {
                    string str = FNPCDD.DD("") + windowName + FNPCDD.DD("OMSVythX");
                    FNPCLog.Log(FNPCDD.DD("bwJiYxSCUNSXyaJiywQhbMSlytHlYtzXOn") + str);
                    return str;
                }
            }
            else
            {
                string str = FNPCDD.DD("UVTEULrfUVPkYaOEqwhiYL7uOLHQUt5");
                FNPCLog.Log(FNPCDD.DD("bwJiYxSCUNSXyaJiywQhbMSlytHlYtzXOn") + str);
                return str;
            }
        }
        

    }
}
