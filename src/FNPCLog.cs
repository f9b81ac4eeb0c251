using System;
using System.IO;
using UnityEngine;

namespace CYRARIX
{
    public class FNPCLog 
    {
        const String LOG_PATH = "fnpclog";
        
        public static bool isLog = false;
        
        /// <summary>
        /// Starts false and becomes true only when WriteLog actually writes to the file.
        /// FNPCAbsAdapter uses it to decide whether to log result details.
        /// </summary>
        public static bool IsWriteLog = false;
        
        public static bool IsDemoApp   = false;

        /// <summary>
        /// Makes the START banner appear once per process, before the first line written to any log
        /// file.
        /// </summary>
        private static bool _isFirst = false;
        /// <summary>
        /// 0 means not yet checked, 1 means the marker file exists, and -1 means it does not.
        /// </summary>
        private static int _debugLogFileExistStatus = 0;
        private static String _debugLogFilePath = "";

        public static void Log(String str)
        {
            if (isLog) {
                UnityEngine.Debug.Log("fnpc-dev: " + str);
            }
            WriteLog("D", str);
        }

        public static void LogAlways(String str) {
            UnityEngine.Debug.Log("fnpc: " + str);
            WriteLog("I", str);
        }

        public static void Error(String str) {
            UnityEngine.Debug.LogError("fnpc-err: " + str);
            WriteLog("E", str);
        }

        public static void WriteLog(String text) {
            WriteLog("I", text);
        }

        /// <summary>
        /// Each call opens the day's file, appends one line and closes it again. Any exception is
        /// reported on the Unity console and never rethrown.
        /// </summary>
        private static void WriteLog(String tag, String text) {
            try {
                if (CheckDebugLogFileExistAndReset() && !String.IsNullOrEmpty(_debugLogFilePath)) {
                    IsWriteLog = true;
                    var day = FNPCUtil.GetDateTimeNowStr("yyyyMMdd");
                    // The file name uses the current date, so lines written after midnight go to a
                    // new file such as fnpc_yyyyMMdd.log for the new day.
                    var filePath = Path.Combine(Environment.CurrentDirectory, LOG_PATH, String.Format("fnpc_{0}.log", day));
                    StreamWriter stream = File.AppendText(filePath);
                    
                    if (!_isFirst) {
                        _isFirst = true;
                        stream.WriteLine(
                              "\n========== <START> =========="
                        );
                    }
                    var time = FNPCUtil.GetDateTimeNowStr("[HH:mm:ss.fff]");
                    var content = time + " [" + tag + "] " + text;
                    stream.WriteLine(content);
                    stream.Flush();
                    stream.Close();
                }
            } catch (Exception e) {
                UnityEngine.Debug.LogError("fnpc: WriteLog error: " + e.GetType() + ", " + e.ToString());
            }
        }

        private static bool CheckDebugLogFileExistAndReset() {
            // Checked only once per process, against the working directory at that moment, so a
            // marker file created later takes effect only after a restart.
            if (_debugLogFileExistStatus == 0) {
                _debugLogFilePath = Path.Combine(Environment.CurrentDirectory, LOG_PATH, "fnpc.debug");
                if (File.Exists(_debugLogFilePath)) {
                    _debugLogFileExistStatus = 1;
                } else {
                    _debugLogFileExistStatus = -1;
                }
            }
            return _debugLogFileExistStatus == 1;
        }
    }
}
