/*
 * Declares keyed reads from a parsed JSON object: ints, longs, strings, lists of T, and whether a
 * key exists.
 */
using System.Collections.Generic;

namespace CYRARIX.BGP
{
    public interface BgpJson<T>
    {
        int GetInt(string key);

        string GetString(string key);

        List<T> GetList(string key);

        bool HasKey(string key);

        long GetLong(string key);
    }
}
