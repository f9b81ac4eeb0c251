/*
 * Resolves a configuration string for a key by weighing a caller-supplied value against a global
 * entry stored under "func#key". The two Cfg-named methods only forward to their plain
 * counterparts. The param overload reads the caller value out of an FNParam, then hands it to
 * GetFromValueOrGlobal, which applies the precedence rules.
 */
using System;

namespace CYRARIX
{
    public class FNCfgGlobalData : FNGlobalData
    {
        public static string GetFromParamOrCfgGlobal(FNParam param, string key, string func, string defaultValue = "")
        {
            return GetFromParamOrGlobal(param, key, func, defaultValue);
        }

        public static string GetFromParamOrGlobal(FNParam param, string key, string func, string defaultValue = "")
        {
            // A null param counts as an empty value, so the global entry or the default decides.
            return GetFromValueOrGlobal(param != null ? param[key] : "", key, func, defaultValue);
        }

        public static string GetFromValueOrCfgGlobal(string value, string key, string func, string defaultValue = "")
        {
            return GetFromValueOrGlobal(value, key, func, defaultValue);
        }

        public static string GetFromValueOrGlobal(string value, string key, string func, string defaultValue = "")
        {
            string funcValue = Get(func + "#" + key);
            // A global entry that begins with a nine-character "[replace]" marker beats even a
            // non-empty caller value. The marker is matched case-insensitively, and full-width
            // brackets 【】 are accepted. For example "【REPLACE】abc" lowercases and maps to
            // "[replace]", so "abc" is returned.
            if (funcValue != null && funcValue.Length >= 9
                && funcValue.Substring(0, 9).ToLower().Replace("【", "[").Replace("】", "]") == "[replace]")
            {
                return funcValue.Substring(9);
            }
            // Without the marker the order is: a non-empty caller value, then a non-empty global
            // entry, then defaultValue.
            if (value != null && value.Length > 0)
            {
                return value;
            }
            if (funcValue != null && funcValue.Length > 0)
            {
                return funcValue;
            }
            return defaultValue;
        }

    }
}
