/*
 * Holds one cached host record: a main host, the cached host judged valid, when it was first saved
 * and how long it stays valid. ToMap writes all four fields as strings under four fixed key
 * constants. MapToCacheHost reads back only the keys that are present and fills this instance in
 * place, so a round trip restores the record. IsValid compares the save time plus the lifetime
 * against a current time supplied by the caller.
 */
using System.Collections.Generic;

namespace CYRARIX.BGP
{
    public class CacheHostEntry
    {
        /// <summary>
        /// Map key for mainHost; the three constants below key the other fields in both ToMap and
        /// MapToCacheHost.
        /// </summary>
        public static readonly string FN_MAIN_HOST = FNPCDD.DD("YVHmyVqzawfQ6tHm6L7oqn");

        public static readonly string FN_CACHE_HOST = FNPCDD.DD("YVHmyVqzawPQywQhawQpbuA");

        public static readonly string FN_SAVE_DATE = FNPCDD.DD("YVHmbwrwYJ7Kyajh");

        public static readonly string FN_SAVE_TIME_OUT = FNPCDD.DD("YVHmbwrwYJ7C6tfhaw7fqn");

        public string mainHost;

        public string cacheValidHost;

        /// <summary>
        /// -1 marks a record that was never saved; IsValid treats any value at or below zero as
        /// invalid.
        /// </summary>
        public long firstSaveDate;

        /// <summary>
        /// Lifetime added to firstSaveDate in IsValid, in the same unit as curTimeS; defaults to
        /// 7200.
        /// </summary>
        public long invalidTime;

        public CacheHostEntry()
        {
            this.mainHost = "";
            this.cacheValidHost = "";
            this.firstSaveDate = -1L;
            this.invalidTime = 7200L;
        }

        public virtual Dictionary<string, string> ToMap()
        {
            Dictionary<string, string> map = new Dictionary<string, string>()
            {
                { FN_MAIN_HOST, mainHost},
                { FN_CACHE_HOST, cacheValidHost},
                { FN_SAVE_DATE, firstSaveDate.ToString()},
                { FN_SAVE_TIME_OUT, invalidTime.ToString()}
            };
            return map;
        }

        public virtual CacheHostEntry MapToCacheHost(Dictionary<string, string> map)
        {
            if(null != map)
            {
                if(map.ContainsKey(FN_MAIN_HOST))
                {
                    mainHost = map[FN_MAIN_HOST];
                }
                if(map.ContainsKey(FN_CACHE_HOST))
                {
                    cacheValidHost = map[FN_CACHE_HOST];
                }
                if(map.ContainsKey(FN_SAVE_DATE))
                {
                    // long.Parse throws on a non-numeric stored value, and by then mainHost and
                    // cacheValidHost may already have been overwritten.
                    firstSaveDate = long.Parse(map[FN_SAVE_DATE]);
                }
                if(map.ContainsKey(FN_SAVE_TIME_OUT))
                {
                    invalidTime = long.Parse(map[FN_SAVE_TIME_OUT]);
                }
            }
            return this;
        }

        public virtual bool IsValid(long curTimeS)
        {
            // Example: saved at 1000 with invalidTime 7200, the record is valid up to curTimeS
            // 8200 inclusive and invalid at 8201.
            return firstSaveDate > 0 && !(firstSaveDate + invalidTime < curTimeS);
        }

        public override string ToString()
        {
            // Concatenates the four fields in declaration order between fixed separator strings.
            return FNPCDD.DD("") + this.mainHost + FNPCDD.DD("IxSlytPkYJYQULhKWL7oqcC") + this.cacheValidHost + FNPCDD.DD("IxSV6a0oqrPQqVJRyajhBA") +
                this.firstSaveDate.ToString() + FNPCDD.DD("") + this.invalidTime.ToString() + FNPCDD.DD("mA");
        }
    }
}
