/*
 * Declares the platform services the BGP code uses: URL host parsing, network checks, delayed and
 * async execution, JSON conversion of string maps, local key-value storage, clocks, signing, MD5
 * hashing and user and info lookups.
 */
using System;
using System.Collections.Generic;

namespace CYRARIX.BGP
{
    public interface BgpAdapter
    {
        string GetHost(string url);

        bool HasNet();

        void ExecDelay(Action<object> back, long delayMs);

        string MapToJsonStr(Dictionary<string, string> errMsgMap);

        Dictionary<string, string> JsonStrToMap(string jsonStr);

        void SaveToLocal(string key, string value);

        string GetFromLocal(string key);

        void DeleteCacheHost(string host);

        long GetCurTimeS();

        long GetCurTimeMS();

        string GetSignKey();

        string Md5(string s);

        string GetFnInfoValue(string key);

        void ExecuteAsyncTask(Action<object> asyncOperation);

        string GetUid();
    }
}
