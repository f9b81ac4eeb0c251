/*
 * Helpers shared by the platform-specific wrappers: a lazily cached platform-id check and a
 * remapping of a few callback codes.
 */
using System;

namespace CYRARIX.Platform
{
    /// <summary>
    /// 4399girl 接入工具方法。
    /// </summary>
    public class SpecialApiUtil
    {
        private static String fnpidRaw = null;

        public static Boolean IsFNPidRaw(String fnpid)
        {
            // The id is fetched again on every call while the cached value is null or empty.
            if (String.IsNullOrEmpty(fnpidRaw))
            {
                PlatformInfo info = CYRARIXClient.invoke(FNPCDD.DD("YwJC5L9QqLYpbVf0UVYp"));
                fnpidRaw = info.fnpidraw;
            }
            return String.Equals(fnpidRaw, fnpid);
        }

        /// <summary>
        /// 4399自定义 msgCode 转化为 CYRARIX msgCode。
        /// 适用几个特别的回调码。
        /// </summary>
        public static int GetRawSpecialCode(int code)
        {
            // Only three codes are rewritten: 1→0, -1→1 and -2→2. Any other code, such as 3, is
            // returned unchanged.
            switch (code)
            {
                case 1:
                    return 0;
                case -2:
                    return 2;
                case -1:
                    return 1;
                default:
                    return code;
            }
        }
    }
}
