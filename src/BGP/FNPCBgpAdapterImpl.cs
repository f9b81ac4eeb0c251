/*
 * Implements BgpAdapter with the SDK's own helpers: delays run through FNPCGlobalBehaviour, JSON
 * through FNParam, clocks through FNPCUtil, info and user id through FNGlobalData, and local
 * storage through CYRARIXWrapper.invoke calls named by constant strings. Errors in host parsing
 * and JSON conversion are logged and turned into an empty string or null instead of being thrown.
 * HasNet always reports true, and ExecuteAsyncTask runs the operation at once on the caller's
 * thread. Md5Utils hashes the UTF-8 bytes and appends each hash byte using a constant format
 * string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace CYRARIX.BGP
{
    public class BgpAdapterImpl : BgpAdapter
    {
        public string GetHost(string url)
        {
            try
            {
                // Uri throws on a relative or malformed url, which lands in the catch and yields
                // an empty string.
                return new Uri(url).Host;
            }
            catch(Exception e)
            {
                FNPCLog.LogAlways(FNPCDD.DD("")+e.Message);
            }
            return "";
        }

        public bool HasNet()
        {
            return true;
        }

        public void ExecDelay(Action<object> doAction, long delayMs)
        {
            // RunDelay takes seconds, so the milliseconds are divided by 1000f; for example, 1500
            // ms becomes 1.5.
            FNPCGlobalBehaviour.Instance.RunDelay(delayMs / 1000f, () => 
            {
                doAction(null);
            });
        }

        public string MapToJsonStr(Dictionary<string, string> map)
        {
            try
            {
                // A null or empty map yields an empty string, not an empty JSON object.
                if(null != map && map.Count > 0)
                {
                    FNParam fnParams = new FNParam();
                    foreach(var v in map)
                    {
                        fnParams[v.Key] = v.Value;
                    }
                    return fnParams.toJson();
                }
            }
            catch(Exception e)
            {
                FNPCLog.LogAlways(FNPCDD.DD("")+e.Message);
            }
            return "";
        }

        public Dictionary<string, string> JsonStrToMap(string jsonStr)
        {
            try
            {
                // Null or empty input returns null, and so does a parse failure.
                if(null != jsonStr && jsonStr.Length > 0)
                {
                    FNParam fnParams = new FNParam(jsonStr);
                    return fnParams.getDictionary();
                }
            }
            catch(Exception e)
            {
                FNPCLog.LogAlways(FNPCDD.DD("")+e.Message);
            }
            return null;
        }

        public void SaveToLocal(string key, string value)
        {
            FNParam pParam = new FNParam();
            pParam[key] = value;
            // The callback is empty, so the outcome of the store is ignored.
            CYRARIXWrapper.invoke(FNPCDD.DD("bwrwY59pywrXjLrCyA"), pParam, delegate(int code, string msg, string data)
            {
            });
        }

        public string GetFromLocal(string key)
        {
            FNParam paramKeys = new FNParam();
            paramKeys[key] = "";
            // ret changes only if invoke runs the callback before returning; otherwise the empty
            // string is returned.
            string ret = "";
            CYRARIXWrapper.invoke(FNPCDD.DD("YwJC1L7lyt9RyajQ"), paramKeys, delegate(int code, string msg, string data)
            {
                ret = ((FNParam)data)[key];
            });
            return ret;
        }

        public void DeleteCacheHost(string key)
        {
            FNParam pParam = new FNParam();
            // The key is sent with an empty value.
            pParam[key] = "";
            CYRARIXWrapper.invoke(FNPCDD.DD("bVJ2UuYh1L7lyt9RyajQ"), pParam, delegate(int code, string msg, string data)
            {
            });
        }

        public long GetCurTimeS()
        {
            return FNPCUtil.GetSeconds();
        }

        public long GetCurTimeMS()
        {
            return FNPCUtil.GetMilliseconds();
        }

        public string GetSignKey()
        {
            return FNPCDD.DD("");
        }

        public string Md5(string data)
        {
            return Md5Utils.CalculateMD5(data);
        }

        public string GetFnInfoValue(string key)
        {
            return FNGlobalData.Get(key);
        }

        public void ExecuteAsyncTask(Action<object> asyncOperation)
        {
            // Runs synchronously and passes null as the argument.
            asyncOperation(null);
        }

        public string GetUid()
        {
            // Falls back to a constant id when the stored value is null or empty; on success the
            // lookup runs twice.
            if(!string.IsNullOrEmpty(FNGlobalData.Get(FNPCDD.DD("qthK"))))
                return FNGlobalData.Get(FNPCDD.DD("qthK"));

            return FNPCDD.DD("dn");
        }
    }

    class Md5Utils
    {
        public static string CalculateMD5(string input)
        {
            using(MD5 md5 = MD5.Create())
            {
                // Encoding.UTF8.GetBytes throws on null input; MD5 yields 16 bytes, and each is
                // appended in order.
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();

                for(int i = 0;i < hashBytes.Length;i++)
                    sb.Append(hashBytes[i].ToString(FNPCDD.DD("FcO")));

                return sb.ToString();
            }
        }
    }
}
