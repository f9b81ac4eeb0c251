/*
 * Implements BgpJson by parsing the JSON string once into an FNParam in the constructor and
 * answering each read from it. A parse failure is logged and leaves the parsed object null, and
 * then GetList returns null and HasKey returns false.
 */
using System;
using System.Collections.Generic;

namespace CYRARIX.BGP
{
    public class BgpJsonImpl<T> : BgpJson<T>
    {
        private FNParam _fnParams;

        public BgpJsonImpl(string jsonStr)
        {
            try
            {
                _fnParams = new FNParam(jsonStr);
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }

        public int GetInt(string key)
        {
            // Passes -1 as the fallback value to FNParam.get, and GetLong passes -1L the same way.
            return _fnParams.get(key, -1);
        }

        public string GetString(string key)
        {
            return _fnParams.get(key, "");
        }

        public List<T> GetList(string key)
        {
            if(null != _fnParams)
            {
                return FNParam.parseList<T>(_fnParams.get(key));
            }
            return null;
        }

        public bool HasKey(string key)
        {
            // A key counts as present when either the object lookup or the plain value lookup
            // returns non-null.
            return null != _fnParams && (null != _fnParams.getObj(key) || null != _fnParams.get(key));
        }

        public long GetLong(string key)
        {
            return _fnParams.get(key, -1L);
        }
    }
}
