/*
 * Keeps the SDK's endpoint hosts and derived URLs in static fields, and Init and
 * UpdateUrlFromParamIfNotEmpty recompute them. Init picks hosts by environment: the test server, a
 * mirror setting, or the defaults, each overridable from the param. It then configures BgpClient
 * routers, the log URL and host mappings, and rebuilds the four endpoint URLs. The lookup helpers
 * accept a value only if it is non-empty and starts with a fixed prefix; otherwise they fall back
 * to the given default. Init has to run before the endpoint URLs are read, because their first
 * values come from the default hosts at type initialization.
 */
using CYRARIX.BGP;

namespace CYRARIX
{
    public class FNPCConfigUrl
    {
        /// <summary>
        /// Static initializers run in textual order, so these defaults exist before HOST_FNAPI,
        /// HOST_CYRARIX and the URLs built from them further down.
        /// </summary>
        public static string DEFAULT_HOST_FNAPI = FNPCDD.DD("6ejCbedsIN7VUVrz6WHQ6ahoUWHlUwC");
        public static string DEFAULT_HOST_CYRARIX = FNPCDD.DD("6ejCbedsIN7VU8PK6NHQ6ahoUWHlUwC");
        public static string DEFAULT_LOG_YD_URL = FNPCDD.DD("6ejCbedsIN7HI8r9PcKHIVPpUW7KyajQywypyaSvIuSfbwEp");
        public static string DEFAULT_LOG_YD_URL_EXTERNAL = FNPCDD.DD("6ejCbedsIN7HIlRNdwQQULRiyw72IwjQqLrlYM7QbLKpbeJo6xT");
        /// <summary>
        /// Starts as the default and is replaced by Init or UpdateUrlFromParamIfNotEmpty.
        /// </summary>
        public static string LOG_YD_URL = DEFAULT_LOG_YD_URL;

        public static string BGP_GLOBAL_ROUTER_URL = FNPCDD.DD("6ejCbedsIN7NUuJCYaOiYoOwdNHlUwCpbMHz6en");
        public static string BGP_LOG_URL = FNPCDD.DD("6ejCbedsIN7QbLhQbLCiYukCdoKHIVPpUW7QbLKpyaS2Io0ldL0hylAgd1R9PV5H3cR9");

        /// <summary>
        /// Test default used for both the fnapi and the cyrarix host.
        /// </summary>
        public const string DEFAULT_HOST_CYRARIX_TEST = "https://cyrarix.demo.gamesdk.example";

        /// <summary>
        /// Mirror hosts and log URLs; Init only ever picks the _1 entries.
        /// </summary>
        public const string MJ_HOST_1 = "https://cyrarix.mirror-one.example";
        public const string MJ_HOST_2 = "https://cyrarix.mirror-two.example";
        public const string MJ_HOST_3 = "https://cyrarix.mirror-three.example";

        public const string MJ_LOG_YD_URL_1 = "https://y.mirror-one.example/datacf/api/push/";
        public const string MJ_LOG_YD_URL_2 = "https://y.mirror-two.example/datacf/api/push/";
        public const string MJ_LOG_YD_URL_3 = "https://y.mirror-three.example/datacf/api/push/";

        public static string HOST_FNAPI = DEFAULT_HOST_FNAPI;
        public static string HOST_CYRARIX = DEFAULT_HOST_CYRARIX;

        /// <summary>
        /// Concatenated once at type initialization; changing a host does not update these, so Init
        /// and UpdateUrlFromParamIfNotEmpty rebuild them explicitly.
        /// </summary>
        public static string FN_INIT_URL = HOST_FNAPI + "/api/init/v4.0";
        public static string FN_ORDER_URL = HOST_CYRARIX + FNPCDD.DD("Iw7NYLJNIz");

        public static string FN_FNCFG_URL = HOST_FNAPI + "/api/fncfg/v1.0/configs";
        public static string FN_INITCFG_URL = HOST_FNAPI + "/api/initcfg/v1.0/configs";

        public static void Init(FNParam param)
        {
            // A null param becomes an empty one so the param lookups below don't fail; only global
            // data and defaults then apply.
            if (param == null)
            {
                param = new FNParam();
            }
            // Branch order matters: the test server wins, then a mirror setting equal to one
            // specific value, else the production defaults.
            if (IsTestServer(param))
            {
                HOST_FNAPI = GetUrlFromParam(param, FNInnerKey.KEY_fnapiHostTest, DEFAULT_HOST_CYRARIX_TEST);
                HOST_CYRARIX = GetUrlFromParam(param, FNInnerKey.KEY_cyrarixHostTest, DEFAULT_HOST_CYRARIX_TEST);
                LOG_YD_URL = GetUrlFromParam(param, FNInnerKey.KEY_ydUrlTest, FNPCDD.DD("6ejCbedsIN726uAiPcdH3aPHIVPpUW7KyajQywypyaSvIuSfbwEp"));
            }
            else if (FNGlobalData.GetFromParamOrGlobal(param, FNPCDD.DD("6aPP6E")) == FNPCDD.DD("dA"))
            {
                HOST_FNAPI = GetUrlFromParam(param, FNInnerKey.KEY_fnapiHost, MJ_HOST_1);
                HOST_CYRARIX = GetUrlFromParam(param, FNInnerKey.KEY_cyrarixHost, MJ_HOST_1);
                LOG_YD_URL = GetUrlFromParam(param, FNInnerKey.KEY_ydUrl, MJ_LOG_YD_URL_1);
            }
            else
            {
                HOST_FNAPI = GetUrlFromParam(param, FNInnerKey.KEY_fnapiHost, DEFAULT_HOST_FNAPI);
                // In the default branch a valid override also replaces DEFAULT_HOST_*. For
                // example, Init with fnapiHost X makes X the default, so a later Init without the
                // key still yields X.
                if (HOST_FNAPI != DEFAULT_HOST_FNAPI)
                {
                    DEFAULT_HOST_FNAPI = HOST_FNAPI;
                }
                HOST_CYRARIX = GetUrlFromParam(param, FNInnerKey.KEY_cyrarixHost, DEFAULT_HOST_CYRARIX);
                if (HOST_CYRARIX != DEFAULT_HOST_CYRARIX)
                {
                    DEFAULT_HOST_CYRARIX = HOST_CYRARIX;
                }
                LOG_YD_URL = GetUrlFromParam(param, FNInnerKey.KEY_ydUrl, DEFAULT_LOG_YD_URL);
                // A second setting matching either of two values switches the log URL fallback to
                // the external one, but a valid KEY_ydUrl in the param still wins.
                if (FNGlobalData.GetFromParamOrGlobal(param, FNPCDD.DD("6aPrFejhbVHQUn")) == FNPCDD.DD("dA") 
                    || FNGlobalData.GetFromParamOrGlobal(param, FNPCDD.DD("6aPrFejhbVHQUn")) == FNPCDD.DD("qe0fYA"))
                {
                    LOG_YD_URL = GetUrlFromParam(param, FNInnerKey.KEY_ydUrl, DEFAULT_LOG_YD_URL_EXTERNAL);
                }

            }
            // BGP setup is wrapped so a bad host list only logs an error and the URL rebuild below
            // still runs.
            try
            {
                BgpClient.SetGlobalRouters(GetUrlFromParam(param, FNInnerKey.KEY_bgpGlobalRouterUrl, BGP_GLOBAL_ROUTER_URL));
                BgpClient.SetBgpLogUrl(GetUrlFromParam(param, FNInnerKey.KEY_bgpLogUrl, BGP_LOG_URL));
                
                string bgpInfo = param.get<string>(FNInnerKey.KEY_bgpHostInfos, "");
                // The list is parsed only when the string starts and ends with specific
                // delimiters; anything else is ignored silently.
                if (!string.IsNullOrEmpty(bgpInfo) && bgpInfo.StartsWith(FNPCDD.DD("tz")) && bgpInfo.EndsWith(FNPCDD.DD("aA")))
                {
                    var infoList = FNParam.parseList<FNParam>(bgpInfo);
                    if (infoList != null && infoList.Count > 0)
                    {
                        foreach (var hostInfo in infoList)
                        {
                            string mainHost = hostInfo[FNPCDD.DD("UtrvUKQpbuA")];
                            string bgpHost = hostInfo[FNPCDD.DD("yVqzWL7oqn")];
                            string routerUrl = hostInfo[FNPCDD.DD("bV7fqLJNWL7oqn")];
                            // An entry is used only when all three fields are non-empty and the
                            // router URL has the required prefix; other entries are logged and
                            // skipped.
                            if (!string.IsNullOrEmpty(mainHost) && !string.IsNullOrEmpty(bgpHost) && !string.IsNullOrEmpty(routerUrl) && routerUrl.StartsWith(FNPCDD.DD("6ejCbn")))
                            {
                                // Several fixed substrings are removed from both hosts before
                                // registration; the router URL is passed through unchanged.
                                mainHost = mainHost.Replace(FNPCDD.DD("6ejCbed"), "").Replace(FNPCDD.DD("6ejCbn"), "").Replace(FNPCDD.DD("3MTp"), "").Replace(FNPCDD.DD("Iz"), "");
                                bgpHost = bgpHost.Replace(FNPCDD.DD("6ejCbed"), "").Replace(FNPCDD.DD("6ejCbn"), "").Replace(FNPCDD.DD("3MTp"), "").Replace(FNPCDD.DD("Iz"), "");
                                BgpClient.SetHostHostInfo(new HostInfo().SetMainHost(mainHost).SetBgpHost(bgpHost).SetRouterUrl(routerUrl));
                            }
                            else
                            {
                                FNPCLog.LogAlways("ignore bgp hostInfo: ");
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                FNPCLog.LogAlways("set host info error: " + e.Message);
            }
            // Rebuilt from whichever hosts the branches above chose.
            FN_INIT_URL = HOST_FNAPI + "/api/init/v4.0";
            FN_ORDER_URL = HOST_CYRARIX + FNPCDD.DD("Iw7NYLJNIz");

            FN_FNCFG_URL = HOST_FNAPI + "/api/fncfg/v1.0/configs";
            FN_INITCFG_URL = HOST_FNAPI + "/api/initcfg/v1.0/configs";

            // The fncfg and init-info URLs are copied into global data only when the param holds a
            // valid one; otherwise global data keeps its value.
            AddToGlobal(param, FNInnerKey.KEY_fncfgUrl);
            AddToGlobal(param, FNInnerKey.KEY_initInfoUrl);
        }

        /**
         * 更新url
         */
        public static void UpdateUrlFromParamIfNotEmpty(FNParam param)
        {
            // Unlike Init, the current value is the fallback, so a missing or invalid key leaves a
            // host unchanged, and DEFAULT_HOST_* are never touched.
            HOST_FNAPI = GetUrlFromParamWithCheckTestServer(param, FNInnerKey.KEY_fnapiHost, HOST_FNAPI);
            HOST_CYRARIX = GetUrlFromParamWithCheckTestServer(param, FNInnerKey.KEY_cyrarixHost, HOST_CYRARIX);
            LOG_YD_URL = GetUrlFromParamWithCheckTestServer(param, FNInnerKey.KEY_ydUrl, LOG_YD_URL);
            FN_INIT_URL = HOST_FNAPI + "/api/init/v4.0";
            FN_ORDER_URL = HOST_CYRARIX + FNPCDD.DD("Iw7NYLJNIz");
            FN_FNCFG_URL = HOST_FNAPI + "/api/fncfg/v1.0/configs";
            FN_INITCFG_URL = HOST_FNAPI + "/api/initcfg/v1.0/configs";
        }

        /**
         * 从params里取值
         */
        public static string GetUrlFromParam(FNParam param, string key, string defaultUrl)
        {
            if (param != null)
            {
                string url = param[key];
                // The prefix check runs on a lowercased copy, but the URL is returned in its
                // original case; an empty or unprefixed value gives defaultUrl.
                if (!string.IsNullOrEmpty(url) && url.ToLower().StartsWith(FNPCDD.DD("6ejCbn")))
                {
                    return url;
                }
            }
            return defaultUrl;
        }

        /**
         * 放入globa
         */
        private static void AddToGlobal(FNParam param, string key)
        {
            // The empty fallback means nothing is written when the param has no valid URL.
            string tmp = GetUrlFromParam(param, key, "");
            if (!string.IsNullOrEmpty(tmp))
            {
                FNGlobalData.PutIfNotEmpty(key, tmp);
            }
        }

        /**
         * 检查测试环境
         */
        public static string GetUrlFromParamWithCheckTestServer(FNParam param, string key, string defaultUrl)
        {
            if (param != null)
            {
                string url = param[key];
                // On a test server the key with a suffix appended is tried first and replaces the
                // plain value only if valid; otherwise the plain value is still checked.
                if (IsTestServer(param))
                {
                    string url2 = param[key + FNPCDD.DD("JLJoqn")];
                    if (!string.IsNullOrEmpty(url2) && url2.ToLower().StartsWith(FNPCDD.DD("6ejCbn")))
                    {
                        url = url2;
                    }
                }
                if (!string.IsNullOrEmpty(url) && url.ToLower().StartsWith(FNPCDD.DD("6ejCbn")))
                {
                    return url;
                }
            }
            return defaultUrl;
        }

        /**
         * 检查测试环境
         */
        public static string GetUrlFromGlobalWithCheckTestServer(string key, string defaultUrl)
        {
            // Same precedence as the param version, but both keys come from global data and only
            // the global test flag is consulted.
            string url = FNGlobalData.Get(key);
            if (IsTestServer())
            {
                string url2 = FNGlobalData.Get(key + FNPCDD.DD("JLJoqn"));
                if (!string.IsNullOrEmpty(url2) && url2.ToLower().StartsWith(FNPCDD.DD("6ejCbn")))
                {
                    url = url2;
                }
            }
            if (!string.IsNullOrEmpty(url) && url.ToLower().StartsWith(FNPCDD.DD("6ejCbn")))
            {
                return url;
            }
            return defaultUrl;
        }

        //是否测试环境
        public static bool IsTestServer(FNParam param = null)
        {
            // True if either the global flag or the param's flag is set; with no param only the
            // global flag counts.
            return FNGlobalData.Get(FNInnerKey.KEY_isTestServer, false)
                || (param != null && param.get<bool>(FNInnerKey.KEY_isTestServer, false));
        }

    }
}
