/*
 * Static entry points that the native host calls into, plus a trace listener that forwards log
 * output back out through host callbacks. Every string that crosses the boundary is re-encoded on
 * the way in (FixCppToCSharpStringEncode) and on the way out (FixCSharpToCppStringEncode).
 * FNSDKPC_init starts the SDK and reports its init result through its own callback. Calls made
 * later through invokeCSharp report their results to the single default callback that
 * setCallbackDefaultCSharp stores, so the host should register that callback before it invokes
 * anything. Log text only reaches the host once InitLogToUE has run and a listener has been set
 * with setCallbackOnLogCSharp.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace CYRARIX
{
    public class CSharpBridge 
    {
        /// <summary>
        /// Changes the process working directory. FNPCLog builds its log and marker-file paths from
        /// Environment.CurrentDirectory, so this must run before the first log call for those paths
        /// to point here.
        /// </summary>
        public static void setSystemCurrentDirectory(String path)
        {
            System.Environment.CurrentDirectory = path;
        }
    }

    public class FNSDKPCBridge 
    {
        public  delegate void FNBackToUE(int code, String msg, String dataStr);
        
        /// <summary>
        /// Shared by every invokeCSharp call. While it is null, asynchronous results are dropped
        /// without notice.
        /// </summary>
        private static UECallbackDefaultBack _backDefault;

        /// <summary>
        /// A null param is converted to an empty string before the conversion to FNParam. A null
        /// back still lets init run, but its result is discarded.
        /// </summary>
        public static void FNSDKPC_init(String param, FNBackToUE back) 
        {
            // Each call adds one more trace listener, so calling init twice delivers each trace
            // message to the host twice.
            LogBridge.InitLogToUE();
            FNPCLog.LogAlways("CLR Version: " + Environment.Version + ", Cur Dir: " + Environment.CurrentDirectory);
            // The wrapper converts msg and dataStr back to the host encoding; a null value reaches
            // the host as an empty string.
            FNSDKPC.init(FixCppToCSharpStringEncode(param), new FNBack((code, msg, dataStr) => {
                if (back != null) {
                    String msg2 = FixCSharpToCppStringEncode(msg);
                    String dataStr2 = FixCSharpToCppStringEncode(dataStr);
                    back(code, msg2, dataStr2);
                }
            }));
        }

        /// <summary>
        /// The string returned here is the synchronous result of the call. Any later asynchronous
        /// result goes to _backDefault as JSON holding code, msg, data and the echoed _id_, _keep_
        /// and _api_ values.
        /// </summary>
        public static String invokeCSharp(String apiName, String jsonStr)
        {
            String apiName1 = FixCppToCSharpStringEncode(apiName);
            // The JSON text becomes an FNParam through a conversion operator from string.
            FNParam param = FixCppToCSharpStringEncode(jsonStr);
            // These are read before the call and captured by the callback, so every result carries
            // the caller's correlation values even when it arrives later.
            String _id_ = param["_id_"];
            String keep = param["_keep_"];

            return FixCSharpToCppStringEncode(CYRARIX.invoke(apiName1, param, new FNBack((code, msg, dataStr) => {
                FNParam resultParam = new FNParam();
                resultParam["code"] = code + "";
                // Null msg or data become empty strings, so the JSON always contains all six keys.
                resultParam["msg"] = msg == null ? "" : msg;
                resultParam["data"] = dataStr == null ? "" : dataStr;
                resultParam["_id_"] = _id_;
                resultParam["_keep_"] = keep;
                resultParam["_api_"] = apiName1;
                if (_backDefault != null) {
                    _backDefault(FixCSharpToCppStringEncode(resultParam.toJson()));
                }
            })));
        }

        public static bool isSupportCSharp(String apiName)
        {
            return CYRARIX.isSupport(FixCppToCSharpStringEncode(apiName));
        }

        public delegate void UECallbackDefaultBack(String jsonStr);

        public static void setCallbackDefaultCSharp(UECallbackDefaultBack back)
        {
            _backDefault = back;
        }

        /// <summary>
        /// Reads the string's bytes as Encoding.Default produces them and decodes those bytes as
        /// UTF-8. Null becomes an empty string, so callers never receive null.
        /// </summary>
        public static String FixCppToCSharpStringEncode(String str) {
            if (str != null) {
                byte[] bytes = Encoding.Default.GetBytes(str);
                return Encoding.UTF8.GetString(bytes);
            }

            return "";
        }

        /// <summary>
        /// The reverse of FixCppToCSharpStringEncode: UTF-8 bytes are decoded with
        /// Encoding.Default. When Encoding.Default is UTF-8, both methods leave valid text
        /// unchanged.
        /// </summary>
        public static String FixCSharpToCppStringEncode(String str) {
            if (str != null) {
                byte[] bytes = Encoding.UTF8.GetBytes(str);
                return Encoding.Default.GetString(bytes);
            }

            return "";
        }

        /// <summary>
        /// A null buffer gives an empty string rather than null.
        /// </summary>
        public static String ByteToString(byte[] buf)
        {
            if (buf != null) {
                return Encoding.UTF8.GetString(buf);
            }
            return "";
        }

        /// <summary>
        /// Both null and empty input give a zero-length array, never null.
        /// </summary>
        public static byte[] StringToByte(String str)
        {
            if (!String.IsNullOrEmpty(str)) {
                return Encoding.UTF8.GetBytes(str);
            }

            return new byte[]{};
        }
    }

    // ignore-obf-class
    public class LogBridge {
        
        public delegate void OnLogToUE(String level, String msg);
        
        /// <summary>
        /// Turns every Trace Write or WriteLine into a host log call. Without a category the level
        /// is "I"; with one, the category is passed as the level.
        /// </summary>
        class UELogTraceListener: TraceListener
        {
            /// <summary>
            /// Messages are dropped while no host listener has been set.
            /// </summary>
            private void Log(String level, String message) 
            {
                if (_onLogToUE != null) {
                    String level2 = FNSDKPCBridge.FixCSharpToCppStringEncode(level);
                    String message2 = FNSDKPCBridge.FixCSharpToCppStringEncode(message);
                    _onLogToUE(level2, message2);
                }
            }

            public override void Write(String message) {
                Log("I", message);
            }
            
            public override void Write(string message, string category)
            {
                Log(category, message);
            }
            
            public override void WriteLine(String message) {
                Log("I", message);
            }
            
            public override void WriteLine(string message, string category)
            {
                Log(category, message);
            }
        }
        
        /// <summary>
        /// Static, so all listener instances share the one host callback, and replacing it affects
        /// each of them.
        /// </summary>
        private static OnLogToUE _onLogToUE;
        
        public static void InitLogToUE() {
            Trace.Listeners.Add(new UELogTraceListener());
        }

        public static void setCallbackOnLogCSharp(OnLogToUE listener) {
            _onLogToUE = listener;
        }
    }
}
