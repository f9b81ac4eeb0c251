/*
 * Data types and a static facade for requests that fail over between hosts. BgpClient holds one
 * shared BgpClientProxy and forwards host info and requests to it. The global router list and the
 * log url are written to static fields of BgpClientProxy itself, not to the shared instance.
 * BgpResponse carries the outcome of a request and can be flattened into string pairs or JSON.
 */
using System;
using System.Collections.Generic;

namespace CYRARIX.BGP
{
    public class BgpCode
    {
        public const int SUCC = 1;
        public const int FAIL = -1;
        public const int CANCEL = -2;

        public const string TYPE_MAIN_L0 = "main_l0";
        public const string TYPE_BGP_L1 = "bgp_l1";
        public const string TYPE_ROUTER_L2 = "router_l2";
        public const string TYPE_RESERVE = "reserve";
        public const string TYPE_RESERVE_SPEED = "reserve_speed";
        public const string TYPE_LOG = "log";
    }

    public class BgpResponse
    {
        public int state;
        public string msg;
        public long httpCode;
        public string data;
        public string requestUrl;
        public string rawUrl;
        public long time;
        public Exception exception;

        /// <summary>
        /// Every field becomes text, and null strings become empty, so the map always holds all
        /// eight keys. The exception is kept as its ToString text.
        /// </summary>
        public Dictionary<string, string> ToMap()
        {
            return new Dictionary<string, string>
            {
                { "state", state.ToString() },
                { "msg", msg ?? "" },
                { "httpCode", httpCode.ToString() },
                { "data", data ?? "" },
                { "requestUrl", requestUrl ?? "" },
                { "rawUrl", rawUrl ?? "" },
                { "time", time.ToString() },
                { "exception", exception == null ? "" : exception.ToString() }
            };
        }

        /// <summary>
        /// Copies ToMap's pairs into an FNParam and serializes that, so the JSON holds the same
        /// eight keys and text values as ToMap.
        /// </summary>
        public override string ToString()
        {
            var param = new FNParam();
            foreach (var item in ToMap())
            {
                param[item.Key] = item.Value;
            }
            return param.toJson();
        }
    }

    /// <summary>
    /// The hosts a main host fails over to: its BGP host, then the routers that list reserve hosts.
    /// </summary>
    public class HostInfo
    {
        public string mainHost;
        public string bgpHost;
        public IList<string> routerUrls;

        public HostInfo SetMainHost(string mainHost)
        {
            this.mainHost = mainHost;
            return this;
        }

        public HostInfo SetBgpHost(string bgpHost)
        {
            this.bgpHost = bgpHost;
            return this;
        }

        public HostInfo SetRouterUrl(string routerUrl)
        {
            // Replaces any earlier list with a one-item list rather than appending to it, so the
            // last call wins.
            this.routerUrls = new List<string> { routerUrl };
            return this;
        }
    }

    public class BgpClient
    {
        /// <summary>
        /// Made with null and shared by every static call of this class; SetHostHostInfo and
        /// Request both go to this one instance.
        /// </summary>
        private static readonly BgpClientProxy _proxy = new BgpClientProxy(null);

        public static void SetGlobalRouters(string url)
        {
            // Clears first, so a null or empty url leaves no global router at all, and a non-empty
            // url becomes the only one.
            BgpClientProxy.GLOBAL_ROURERS.Clear();
            if (!string.IsNullOrEmpty(url))
            {
                BgpClientProxy.GLOBAL_ROURERS.Add(url);
            }
        }

        public static void SetBgpLogUrl(string url)
        {
            BgpClientProxy.LOG_URL = url;
        }

        public static void SetHostHostInfo(HostInfo info)
        {
            _proxy.SetHostHostInfo(info);
        }

        public static void Request(BgpParam param, Action<int, string, BgpResponse> back, IBgpRequest request)
        {
            _proxy.Request(param, back, request);
        }
    }
}
