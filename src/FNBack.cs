/*
 * The callback shape used across the SDK, with 1 as the success code, a shared error text, and a
 * logging shortcut to FNPCLog.
 */
using System;

namespace CYRARIX
{
    public delegate void FNBack(int code, String msg, String dataStr);

    public class FNCode
    {
        public const int SUCC = 1;

        /// <summary>
        /// Only exactly 1 counts as success; 0 and every other value are failures.
        /// </summary>
        public static bool isSucc(int code)
        {
            return code == SUCC;
        }
    }

    public class ResultMessage
    {
        public const String ERROR_FROM_NATIVE_THREAD = "no user from the launcher or the login";
    }

    public class FNUtil
    {
        public static void Log(String str)
        {
            FNPCLog.Log(str);
        }
    }
}
