/*
 * A process-wide store of strings in a concurrent dictionary, with helpers that move values
 * between the store and FNParam objects. The IfNotEmpty writes skip empty values, so an empty
 * value never replaces a stored one. Lookups check the param before the store.
 */
using System;
using System.Collections.Concurrent;

namespace CYRARIX
{
    /// <summary>
    /// The process-wide settings and values of the SDK.
    /// </summary>
    public class FNGlobalData
    {
        private static readonly ConcurrentDictionary<String, String> _data = new ConcurrentDictionary<String, String>();

        public static String Get(String key)
        {
            String value;
            // A null key returns null instead of reaching ConcurrentDictionary, which rejects null
            // keys.
            return key != null && _data.TryGetValue(key, out value) ? value : null;
        }

        public static T Get<T>(String key, T def)
        {
            return FNEntity.ParseValue(Get(key), def);
        }

        public static void Put(String key, String value)
        {
            if (key != null)
            {
                // A null value is stored as given; only PutIfNotEmpty filters values out.
                _data[key] = value;
            }
        }

        public static void PutIfNotEmpty(String key, String value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                Put(key, value);
            }
        }

        public static void PutFromParamIfNotEmpty(FNParam param, String key, String def = null)
        {
            PutFromParamIfNotEmpty2(param, key, key, def);
        }

        public static void PutFromParamIfNotEmpty2(FNParam param, String globalKey, String paramKey, String def)
        {
            String value = param == null ? null : param[paramKey];
            // A missing or empty param value falls back to def. If def is empty too, nothing is
            // written and the old value stays; for example, a param uid of "" with a null def
            // leaves the stored uid as it was.
            PutIfNotEmpty(globalKey, String.IsNullOrEmpty(value) ? def : value);
        }

        public static void FillFromGlobal(FNParam param, String paramKey, String globalKey)
        {
            String value = Get(globalKey);
            if (param != null && !String.IsNullOrEmpty(value))
            {
                param[paramKey] = value;
            }
        }

        public static String GetFromParamOrGlobal(FNParam param, String key)
        {
            return GetFromParamOrGlobalGuess(param, new String[] { key });
        }

        /// <summary>
        /// Checks every key in the param before any key in the store, so the param's second key
        /// wins over the store's first. Returns "" rather than null when nothing is found.
        /// </summary>
        public static String GetFromParamOrGlobalGuess(FNParam param, String[] keys)
        {
            String value = FNPCUtil.GetParamGuessKV(param, keys);
            if (!String.IsNullOrEmpty(value))
            {
                return value;
            }
            foreach (String key in keys)
            {
                value = Get(key);
                if (!String.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return "";
        }
    }
}
