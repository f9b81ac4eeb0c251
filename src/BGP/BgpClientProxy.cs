/*
 * Routes one HTTP request through up to three fallback stages and reports every failure along the
 * way. Request resolves the main host, may swap in a cached working host, and calls Request_L0. If
 * that fails while the network is up, the cache entry is dropped and the request moves to
 * Request_L1, which uses a configured alternate host. It then moves to Request_L2, where router
 * URLs return candidate hosts that DoReserveCheck probes before the real request is sent again.
 * All traffic passes through DoRequest/DoRequestImpl, which fill in timing and URLs, and
 * IsFinishReq saves any host that succeeded in place of the main host so later requests can reuse
 * it. The cache dictionaries, error messages and router list are static and shared by all
 * instances, while the custom request, log snapshot, probe flag and probe lifetime belong to each
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CYRARIX.BGP
{
    public class BgpClientProxy
    {
        /// <summary>
        /// Routing data per main host, set through SetHostHostInfo. When nothing is stored, Request
        /// uses a HostInfo holding only mainHost, so stage 1 is skipped and stage 2 can only use
        /// GLOBAL_ROURERS.
        /// </summary>
        private static readonly Dictionary<string, HostInfo> _cacheHostInfo = new Dictionary<string, HostInfo>();

        /// <summary>
        /// Target of the report POST in SendLog; when it is null or empty, SendLog substitutes
        /// another value.
        /// </summary>
        public static string LOG_URL = FNPCDD.DD("6ejCbedsIN7QbLhQbLCiYukCdoKHIVPpUW7QbLKpyaS2Io0ldL0hylAgd1R9PV5H3cR9");

        /// <summary>
        /// Codes 1130–1135 are both keys into _errMsgs and the code field of each report. SendLog
        /// treats Err_L0_api_res specially by starting a new field snapshot.
        /// </summary>
        public static readonly int Err_L0_api_res = 1130;

        public static readonly int Err_routerList_res = 1131;

        public static readonly int Err_routerList_null = 1132;

        public static readonly int Err_router_check1 = 1133;

        public static readonly int Err_routerList_check = 1134;

        public static readonly int Err_router_api_res = 1135;

        /// <summary>
        /// Fallback router URLs for Request_L2, used only when the host's own HostInfo has no
        /// routerUrls. The list is shared by all instances, and nothing in this class adds to it.
        /// </summary>
        public static readonly IList<string> GLOBAL_ROURERS = new List<String>();
        
        /// <summary>
        /// Adapter for clock, host parsing, JSON, local storage, MD5, network state and scheduling.
        /// </summary>
        private BgpAdapter _bgpLinker;

        /// <summary>
        /// Replaced by each Request call and read by the DoRequest overload that takes no explicit
        /// request. A later Request on the same instance therefore changes the strategy used by
        /// retries still pending from an earlier one.
        /// </summary>
        private IBgpRequest _customeBgpRequest;
        
        /// <summary>
        /// In-memory layer over the locally saved valid-host entries, keyed by main host.
        /// GetCacheValidHost fills it from storage on a miss.
        /// </summary>
        private static readonly Dictionary<string, CacheHostEntry> _cacheValidHost = new Dictionary<string, CacheHostEntry>();
        
        /// <summary>
        /// Set by the first accepted probe reply in DoReserveCheck, so later replies neither win
        /// again nor report failure. It is volatile so that a write in one reply callback is seen
        /// by callbacks on other threads.
        /// </summary>
        private volatile bool _isBackReserve = false;

        private static readonly Dictionary<int, string> _errMsgs = new Dictionary<int, string>();

        /// <summary>
        /// Fields of the latest L0 failure report. SendLog copies them into each later report so
        /// stage 1/2 failures are logged together with the original failure.
        /// </summary>
        private Dictionary<string, string> _mapBgpLogInfo;

        /// <summary>
        /// Lifetime taken from a successful probe reply and stamped onto the next saved cache
        /// entry. Only positive values are applied, and DeleteCacheHost resets it to -1.
        /// </summary>
        private long _lastInvalidTime = -1; //默认是没有

        /// <summary>
        /// Because _errMsgs is static, constructing another proxy rebuilds the messages that every
        /// instance reports, using this prefix.
        /// </summary>
        public BgpClientProxy(string prefix){
            _bgpLinker = new BgpAdapterImpl();
            InitErrMsg(prefix);
        }
        
        //添加错误信息
        private void InitErrMsg(string prefix)
        {
            // The table is cleared first because Dictionary.Add would throw on keys left by an
            // earlier construction.
            _errMsgs.Clear();
            if(string.IsNullOrEmpty(prefix)){
                prefix = FNPCDD.DD("JuE");
            }
            _errMsgs.Add(Err_L0_api_res,prefix + FNPCDD.DD("ja0NaCzzawrz6J7NYad") );
            _errMsgs.Add(Err_routerList_res,prefix + FNPCDD.DD("ja0Nau0pqajhbK9vbujmbVJo") );
            _errMsgs.Add(Err_routerList_null,prefix + FNPCDD.DD("ja0Nau0pqajhbK9vbujmU8JXUn") );
            _errMsgs.Add(Err_router_check1,prefix + FNPCDD.DD("ja0Nau0pqajhbh7QbLhm9Omqek04lXVA") );
            _errMsgs.Add(Err_routerList_check,prefix + FNPCDD.DD("ja0Nau0pqajhbK9vbujmywQhywX") );
            _errMsgs.Add(Err_router_api_res,prefix + FNPCDD.DD("ja0Nau0pqajhbh7QbLhmbVJo") );
        }

        /**
         * 当网络变化时， 读取本地的 hostInfo
         */
        public void SetHostHostInfo(HostInfo hostInfo)
        {
            // Removing and then adding replaces any earlier entry. hostInfo and its mainHost must
            // be non-null, because a null key makes the dictionary throw.
            if(_cacheHostInfo.ContainsKey(hostInfo.mainHost)){
                _cacheHostInfo.Remove(hostInfo.mainHost);
            }
            _cacheHostInfo.Add(hostInfo.mainHost, hostInfo);
        }

        //主ip  --- map 其他的信息
        private HostInfo GetHostInfo(string host)
        {
            if(_cacheHostInfo.ContainsKey(host)){
                return _cacheHostInfo[host];
            }
            return null;
        }
        
        private void SaveCacheValidHost(string mainHost, string validHost)
        {
            // Nothing is cached when the host that answered is the main host itself, so a success
            // on the main URL leaves any earlier entry as it was.
            if (mainHost.Equals(validHost)) { 
                return;
            }
            CacheHostEntry entry = GetCacheValidHost(mainHost);
            if (entry == null) {
                entry = new CacheHostEntry();
            }
            // A new entry, or one that IsValid rejects at the current time, gets a fresh
            // firstSaveDate. An entry still accepted keeps its original save time.
            if (!entry.IsValid(_bgpLinker.GetCurTimeS())) {
                entry.firstSaveDate = _bgpLinker.GetCurTimeS();
            }
            // Only a positive lifetime from the last probe overrides invalidTime; -1 leaves
            // whatever the entry already holds.
            if (_lastInvalidTime > 0) {
                entry.invalidTime = _lastInvalidTime;
            }
            entry.mainHost = mainHost;
            entry.cacheValidHost = validHost;

            // Write-through: memory is updated first, then the entry's map is stored as JSON under
            // the main host, so GetCacheValidHost can reload it when memory has no entry.
            if(_cacheValidHost.ContainsKey(mainHost)){
                _cacheValidHost.Remove(mainHost);
            }
            _cacheValidHost.Add(mainHost, entry);
            Dictionary<string, string> map = entry.ToMap();
            string value = _bgpLinker.MapToJsonStr(map);
            _bgpLinker.SaveToLocal(entry.mainHost, value);
        }

        private CacheHostEntry GetCacheValidHost(string host)
        {
            // Storage is read only on a memory miss. An empty stored value leaves the miss in
            // place, and the method returns null.
            if(!_cacheValidHost.ContainsKey(host)){
                string value = _bgpLinker.GetFromLocal(host);
                if (!IsEmpty(value))
                {
                    Dictionary<string, string> map = _bgpLinker.JsonStrToMap(value);
                    CacheHostEntry entry = new CacheHostEntry().MapToCacheHost(map);
                    if (_cacheValidHost.ContainsKey(host))
                    {
                        _cacheValidHost.Remove(host);
                    }
                    _cacheValidHost.Add(host, entry);
                }
            }
            if (_cacheValidHost.ContainsKey(host)) {
                return _cacheValidHost[host];
            }
            return null;
        }

        /// <summary>
        /// Returns the substitute host only while its entry passes IsValid at the current time, and
        /// the empty string otherwise. ReplaceHostAndProtol treats the empty string as no
        /// replacement.
        /// </summary>
        public string GetValidHost(string host)
        {
            CacheHostEntry entry = GetCacheValidHost(host);
            if (entry != null) {
                if (entry.IsValid(_bgpLinker.GetCurTimeS())) {
                    FNPCLog.Log(FNPCDD.DD("yVqzOeJoYWSkUuPCOLPQ6L5XOLPQywQhWL7oqRJiqe0H3Mn") + entry.ToString());
                    return entry.cacheValidHost;
                }
            }
            return "";
        }

        /// <summary>
        /// Runs after a stage 0 failure. It drops both the memory entry and the stored entry, and
        /// forgets the last probe lifetime so a later save cannot reuse it.
        /// </summary>
        private void DeleteCacheHost(string host)
        {
            _cacheValidHost.Remove(host);
            _bgpLinker.DeleteCacheHost(host);
            _lastInvalidTime = -1;
        }
 

        //*************************************** 请求流程 *******************************/
        public void Request(BgpParam param, Action<int, string, BgpResponse> back, IBgpRequest iBgpRequest)
        {
            // The trace id is the current milliseconds followed by 7 random characters. It is
            // carried into every report for this request so the reports can be correlated.
            string traceId = _bgpLinker.GetCurTimeMS() + StringUtil.GetRandomString(7);
            this._customeBgpRequest = iBgpRequest;
            if (param == null) {
                OnBgpBack(back, BgpCode.FAIL, FNPCDD.DD("bLrNytCE6adEU8JXUn"), new BgpResponse());
                return;
            }

            if (IsEmpty(param.url)) {
                OnBgpBack(back, BgpCode.FAIL, FNPCDD.DD("qa0XOLhoOLJ2bejH"), new BgpResponse());
                return;
            }
            string url = param.url;
			string host = _bgpLinker.GetHost(url);
            // An unregistered host gets a bare HostInfo with only mainHost set.
            HostInfo hostInfo = GetHostInfo(host);
            if (hostInfo == null)
            {
                hostInfo = new HostInfo();
                hostInfo.mainHost = host;
            }
            // With the cache enabled, the first attempt goes straight to the last host that
            // worked. rawUrl still records param.url, so failures are attributed to the main host.
            if (param.isL0UseCache) {
                url = ReplaceHostAndProtol(param.url, GetValidHost(host));
            }
			Request_L0(0, url, param, hostInfo, traceId, back);//开始请求， 第一级别
		}

        /// <summary>
        /// Stage 0 makes one attempt on curUrl and retries after param.retryDelayTime only while
        /// the device reports no network. For example, noNetRetryCount 2 gives attempts with
        /// requestCout 0, 1 and 2 before the failure is reported. With the network present, a
        /// single failure logs, clears the cached host and hands over to stage 1.
        /// </summary>
        private void Request_L0(int requestCout, string curUrl, BgpParam param, HostInfo hostInfo, string traceId, Action<int, string, BgpResponse> back)
        {
            DoRequest(curUrl, BgpCode.TYPE_MAIN_L0, param, (int code, string msg, BgpResponse responseL0) =>
            {
                if (IsFinishReq(code, responseL0)) {
                    OnBgpBack(back, code, msg, responseL0);
                    return;
                }
                //其他因素导致失败，  1级别
                if (!HasNet()) {
                    if (requestCout < param.noNetRetryCount) {
                        RetryGo_L0(++requestCout, curUrl, param, hostInfo, traceId, back);
                        return;
                    }
                    SendLog(Err_L0_api_res, curUrl, traceId, responseL0);
                    OnBgpBack(back, code, msg, responseL0);
                    return;
                }
                SendLog(Err_L0_api_res, curUrl, traceId, responseL0);
                // rawUrl holds the original URL, so this clears the entry for the main host even
                // when curUrl used a cached substitute.
                DeleteCacheHost(_bgpLinker.GetHost(responseL0.rawUrl));
                
                // A stage 1/2 success replaces the result. Any other outcome, including CANCEL
                // when all routers are used up, returns that code with the stage 0 response, so
                // the caller sees the original failure details.
                Request_L1(param, hostInfo, traceId, (int codeL1, string msgL1, BgpResponse responseL1) =>
                {
                    if (codeL1 == BgpCode.SUCC)
                    {
                        OnBgpBack(back, codeL1, msgL1, responseL1);
                    }
                    else
                    {
                        OnBgpBack(back, codeL1, msgL1, responseL0);
                    }
                });
            });
        }

        /**
         * 打印错误信息
         */
        public static string GetErrMsg(int code)
        {
            // Throws KeyNotFoundException for any code not added by InitErrMsg.
            return _errMsgs[code];
        }

        /**
         * 上报错误信息
         */
        private void SendLog(int errCode, string url, string traceId, BgpResponse response)
        {
            FNPCLog.Log(FNPCDD.DD("") + errCode.ToString() + FNPCDD.DD("OeJNUck") + url + FNPCDD.DD("OejNytPhWtAs") + traceId);
            Dictionary<string, string> map;
            // An L0 failure starts a new snapshot. Later reports copy it and add their own fields
            // under separate keys, so Dictionary.Add does not collide on the copied entries.
            if (errCode == BgpClientProxy.Err_L0_api_res) {
                map = new Dictionary<string, string>();
                map.Add(FNPCDD.DD("yw7KYA"), response.httpCode.ToString());
                map.Add(FNPCDD.DD("UaP8"), GetErrMsg(errCode));
                map.Add(FNPCDD.DD("qa0X"), url);
                map.Add(FNPCDD.DD("UtrvUh7KUwfQ6tg"), _bgpLinker.GetHost(url));
                map.Add(FNPCDD.DD("qLh2YA"), response.time.ToString());
                map.Add(FNPCDD.DD("YaQlYaSC6t7i"), response.exception == null ? "" : response.exception.GetType().Name);
                map.Add(FNPCDD.DD("bVJobL7ibw5"), _bgpLinker.MapToJsonStr(response.ToMap()));
                _mapBgpLogInfo = map;
            } else {
                if (_mapBgpLogInfo != null) {
					map = new Dictionary<string,string>(_mapBgpLogInfo);
                } else {
                    map = new Dictionary<string,string>();
                }
                map.Add(FNPCDD.DD("bh7lUwjh"), response.httpCode.ToString());
                map.Add(FNPCDD.DD("bh72bwb"), GetErrMsg(errCode));
                map.Add(FNPCDD.DD("bh7fbVz"), url);
                map.Add(FNPCDD.DD("bh7kUuPC"), _bgpLinker.GetHost(url));
                map.Add(FNPCDD.DD("bh7C6tfh"), response.time.ToString());
                map.Add(FNPCDD.DD("bh7hFeSC"), response.exception == null ? "" : response.exception.GetType().Name);
                map.Add(FNPCDD.DD("bh7NYaPzUwHoYA"), _bgpLinker.MapToJsonStr(response.ToMap()));
            }
            // The snapshot is this same dictionary object, so it gains the trace id here. Copies
            // made later therefore already carry the id of the L0 report.
            if (!map.ContainsKey(FNPCDD.DD("qe0QywJm6tA"))) {
                map.Add(FNPCDD.DD("qe0QywJm6tA"), traceId);
            }
            string dataInfo = GetDataInfo(map);
            BgpParam param = new BgpParam();
            param.method = BgpParam.POST;
            param.url = string.IsNullOrEmpty(LOG_URL) ? FNPCDD.DD("") : LOG_URL;
            Dictionary<string, string> requestParam = new Dictionary<string, string>();
            string uid = _bgpLinker.GetUid();
            // A missing uid is replaced by a fixed value so the field is never empty.
            if (IsEmpty(uid)) {
                uid = FNPCDD.DD("dn");
            }
            requestParam.Add(FNPCDD.DD("qthK"), uid);
            requestParam.Add(FNPCDD.DD("bwJNqVJNawhK"), string.IsNullOrEmpty(FNGlobalData.Get(FNPCDD.DD(""))) ? FNPCDD.DD("dn") : FNGlobalData.Get(FNPCDD.DD("")));
            requestParam.Add(FNPCDD.DD("UL78aujvUt5"), _bgpLinker.GetCurTimeMS().ToString());
            requestParam.Add(FNPCDD.DD("yw7KYA"), errCode.ToString());
            requestParam.Add(FNPCDD.DD("yw7KYJ72bwb"), dataInfo);
            RequestParamsAppendGlobalInfo(requestParam);
            param.extParams = requestParam;
            // Reports always go through RequestDefault rather than the caller's request, and their
            // result is ignored, so report failures never reach the request flow.
            DoRequest(param.url, BgpCode.TYPE_LOG, param, (int code, string msg, BgpResponse response) =>
            {
            }, new RequestDefault());
        }

        /**
         * data
         */
        private string GetDataInfo(Dictionary<string, string> map)
        {
            return _bgpLinker.MapToJsonStr(map);
        }

        /// <summary>
        /// Stage 1 swaps in hostInfo.bgpHost when the stage is enabled and the host is set. A
        /// failed attempt, a missing host or a disabled flag all continue to stage 2, and CANCEL
        /// counts as finished.
        /// </summary>
        private void Request_L1(BgpParam param, HostInfo hostInfo, string traceId, Action<int, string, BgpResponse> back)
        {
            if (param.isUseL1Bgp) {
                if (hostInfo != null && !IsEmpty(hostInfo.bgpHost)) {
					string url = ReplaceHostAndProtol(param.url, hostInfo.bgpHost);
                    DoRequest(url, BgpCode.TYPE_BGP_L1, param, (int code, string msg, BgpResponse response) =>
                    {
                        if (IsFinishReq(code, response)) {
                            OnBgpBack(back, code, msg, response);
                        } else {
                            Request_L2(param, hostInfo, traceId, back);
                        }
                    });
                } else {
                    Request_L2(param, hostInfo, traceId, back);
                }
            } else {
                Request_L2(param, hostInfo, traceId, back);
            }
        }

        /// <summary>
        /// Stage 2 uses the host's own router list first, then the global one. With neither list,
        /// or with the stage disabled, it ends with FAIL.
        /// </summary>
        private void Request_L2(BgpParam param, HostInfo hostInfo, string traceId, Action<int, string, BgpResponse> back)
        {
            if (param.isUseL2RouterReq) {
                if (hostInfo != null && hostInfo.routerUrls != null && hostInfo.routerUrls.Count > 0) {
                    Request_L2_Impl(0, hostInfo.mainHost, hostInfo.routerUrls, param, traceId, back);
                } else if (hostInfo != null && GLOBAL_ROURERS.Count > 0) {
                    Request_L2_Impl(0, hostInfo.mainHost, GLOBAL_ROURERS, param, traceId, back);
                } else {
                    OnBgpBack(back, BgpCode.FAIL, FNPCDD.DD(""), new BgpResponse());
                }
            } else {
				OnBgpBack(back, BgpCode.FAIL, FNPCDD.DD("UVTEUVJhYxSNYarfYaPCOe0pqajhbE"), new BgpResponse());
            }
        }

        /// <summary>
        /// Walks the router list recursively by index. A router that fails, or returns no hosts,
        /// moves on to index + 1. A router that returns hosts is committed to: the probe winner is
        /// used for the final request, and a probe failure ends stage 2 without trying further
        /// routers. Running past the end yields CANCEL.
        /// </summary>
        private void Request_L2_Impl(int index, string mainHost, IList<string> datas, BgpParam param, string traceId, Action<int, string, BgpResponse> back)
        {
            if (datas != null) {
                if (index < datas.Count) {
                    string routerUrl = datas[index];
                    Action<string/*requestUrl*/, IList<string> /*routerList*/, BgpResponse> onSucc = (string requestUrl, IList<string> reserveUrls, BgpResponse response) =>
                    {
						FNPCLog.Log(FNPCDD.DD("yVqzOe0pqajhbMSNYaAEbuJlyNzEbVJ9qtJoqrJNUck") + requestUrl + FNPCDD.DD("") + response.ToString());
                        if (reserveUrls != null && reserveUrls.Count > 0) {
                            //反查到测速集合
                            DoReserveCheck(reserveUrls, traceId, (bool isSucc, string host, string url, BgpResponse responseL3) =>
                            {
                                FNPCLog.Log(FNPCDD.DD("") + isSucc.ToString() + FNPCDD.DD("OLQpbuAs") + host + FNPCDD.DD("OeJNUck") + url + FNPCDD.DD("") + responseL3.ToString());
                                //反查成功
                                if (isSucc) {
                                    string url2 = ReplaceHostAndProtol(param.url, host);
                                    DoRequest(url2, BgpCode.TYPE_RESERVE, param, (int code, string msg, BgpResponse responseL4)=>
                                        {
                                            // A failed final request is reported, but its result
                                            // is passed back either way.
                                            if (!IsFinishReq(code, responseL4)) {
                                                SendLog(Err_router_api_res, responseL4.requestUrl, traceId, responseL4);
                                            }
                                            OnBgpBack(back, code, msg, responseL4);
                                        });
                                } else {
                                    //反查不成功
                                    SendLog(Err_routerList_check, url, traceId, responseL3);
                                    OnBgpBack(back, BgpCode.FAIL, FNPCDD.DD(""), responseL3);
                                }
                            });
                        } else {
                            //反查获取结果失败 或者 结果为空，进行后续流程
                            SendLog(Err_routerList_null, requestUrl, traceId, response);
                            Request_L2_Impl(index + 1, mainHost, datas, param, traceId, back);
                        }
                    };

                    Action<string, BgpResponse> onnErr = (string requestUrl, BgpResponse response) => 
                    {
                        FNPCLog.Log(FNPCDD.DD("") + index.ToString() + FNPCDD.DD("") + requestUrl + FNPCDD.DD("") + response.ToString());
                        SendLog(Err_routerList_res, requestUrl, traceId, response);
                        Request_L2_Impl(index + 1, mainHost, datas, param, traceId, back);//尝试下一个;
                    };
                    // L2 查询 routerUrl
                    RequestRouter(traceId, routerUrl, mainHost, onSucc, onnErr);
                } else {
                    OnBgpBack(back, BgpCode.CANCEL, FNPCDD.DD(""), new BgpResponse());
                }
            } else {
                OnBgpBack(back, BgpCode.CANCEL, FNPCDD.DD("UVTEbV7fqLJNOeJNUn"), new BgpResponse());
            }
        }

        /**
         * 预留反查
         */
        private void DoReserveCheck(IList<string> urls, string traceId, Action<bool, string, string, BgpResponse> reserveBack)
        {
            // Starts one probe per candidate host without waiting for earlier ones and reports the
            // first accepted reply. The flag is reset for each call, and count covers only this
            // call's replies. If no reply is accepted, the reply that brings count up to
            // urls.Count reports failure with its own host and response.
            _isBackReserve = false;
            int count = 0;
            foreach (string reserveHost in urls)
            {
                BgpParam param = new BgpParam();
                Dictionary<string, string> requestParam = new Dictionary<string, string>();
                RequestParamsAppendGlobalInfo(requestParam);
                param.extParams = requestParam;
                // The probe URL wraps the host in a fixed prefix and suffix. On success the caller
                // takes just the host and passes it to ReplaceHostAndProtol.
                param.url = FNPCDD.DD("6ejCbedsINT") + reserveHost + FNPCDD.DD("IwHpyNHCFeA");
                param.method = BgpParam.GET;
                DoRequest(param.url, BgpCode.TYPE_RESERVE_SPEED, param, (int code, string msg, BgpResponse response) =>
                {
                    // Incremented atomically because replies may arrive concurrently.
                    Interlocked.Increment(ref count);
                    if (code == BgpCode.SUCC) {
                        // A success needs non-empty data with the expected leading text. Empty
                        // data or any other start is logged like a failed probe.
                        if (!string.IsNullOrEmpty(response.data) && response.data.StartsWith(FNPCDD.DD("Fz"))) {
                            if (!_isBackReserve) {
                                _isBackReserve = true;
                                BgpJson<string> respJson = new BgpJsonImpl<string>(response.data);
                                if (respJson.HasKey(FNPCDD.DD("YLPmYeJNyajvUwg"))) {
                                    // The reply's lifetime field becomes _lastInvalidTime, with
                                    // negative values replaced by 7200. It is applied when the
                                    // final request's success is saved through SaveCacheValidHost.
                                    _lastInvalidTime = respJson.GetLong(FNPCDD.DD("YLPmYeJNyajvUwg"));
                                    if (_lastInvalidTime < 0) {
                                        _lastInvalidTime = 7200;
                                    }
                                }
                                if (reserveBack != null)
                                {
                                    reserveBack(true, reserveHost, param.url, response);
                                }
                                // The winner returns before the count check, so a reply that both
                                // wins and arrives last never also reports failure.
                                return;
                            }
                        } else {
                            SendLog(Err_router_check1, param.url, traceId, response);
                        }
                    } else {
                        SendLog(Err_router_check1, param.url, traceId, response);
                    }
                    if (count >= urls.Count && !_isBackReserve)
                    {
                        reserveBack(false, reserveHost, param.url, response);
                    }
                }, new RequestDefault());
            }
        }

        /// <summary>
        /// Adds the adapter's value only when it is non-empty and the key is absent, so entries the
        /// caller set first are kept.
        /// </summary>
        private void AppendAttrToParam(Dictionary<string, string> _params, string key)
        {
            if (_params != null)
            {
                string value = _bgpLinker.GetFnInfoValue(key);
                if(!IsEmpty(value))
                {
                    if(!_params.ContainsKey(key)){
                        _params.Add(key, value);
                    }
                }
            }
        }

        /**
         * 追加公共参数到 params
         */
        private Dictionary<string, string> RequestParamsAppendGlobalInfo(Dictionary<string, string> maps)
        {
            // Null input returns null. Otherwise the same map is filled in place and returned.
            if (maps == null)
            {
                return null;
            }
            //产品id
            AppendAttrToParam(maps, FNPCDD.DD("YVH86tA"));
            AppendAttrToParam(maps, FNPCDD.DD(""));
            AppendAttrToParam(maps, FNPCDD.DD("ywhK"));
            AppendAttrToParam(maps, FNPCDD.DD("ythK"));
            AppendAttrToParam(maps, FNPCDD.DD("UwhK"));
            AppendAttrToParam(maps, FNPCDD.DD("bVhK"));
            AppendAttrToParam(maps, FNPCDD.DD(""));
            AppendAttrToParam(maps, FNPCDD.DD("bh7lUwjh"));
            AppendAttrToParam(maps, FNPCDD.DD("YLJw6tPhJehzYA"));
            AppendAttrToParam(maps, FNPCDD.DD("yaSzJVJNbwhpUE"));
            AppendAttrToParam(maps, FNPCDD.DD(""));
            AppendAttrToParam(maps, FNPCDD.DD("bTKeaVA"));
            AppendAttrToParam(maps, FNPCDD.DD("bwPNYtJi"));
            AppendAttrToParam(maps, FNPCDD.DD("qwg"));
            AppendAttrToParam(maps, FNPCDD.DD("6an"));

            AppendAttrToParam(maps, FNPCDD.DD(""));
            AppendAttrToParam(maps, FNPCDD.DD("Uud"));
            AppendAttrToParam(maps, FNPCDD.DD("UuP0Yn"));
            AppendAttrToParam(maps, FNPCDD.DD("UuPCFaSh"));
            AppendAttrToParam(maps, FNPCDD.DD("y80QUVA"));
            AppendAttrToParam(maps, FNPCDD.DD("UVJCqw7N6CHQUt5"));
            return maps;
        }

        /// <summary>
        /// Asks a router URL for candidate hosts. It sends a GET carrying the main host, an MD5
        /// signature of the main host, a fixed string and the adapter's sign key, plus the shared
        /// parameters.
        /// </summary>
        private void DoRequestRouter(string routerUrl, string mainHost, Action<string/* url*/, IList<string>/* urls */, BgpResponse> onUrlSucc, Action<string/* url*/, BgpResponse> onnUrlErr)
        {
            BgpParam param = new BgpParam();
            param.method = BgpParam.GET;
            param.url = routerUrl;
            Dictionary<string, string> requestParam = new Dictionary<string, string>();
            requestParam.Add(FNPCDD.DD("6n"),  mainHost);
            requestParam.Add(FNPCDD.DD("bwh8UE"), _bgpLinker.Md5(mainHost + FNPCDD.DD("auPo6Vvm") + _bgpLinker.GetSignKey()));
            RequestParamsAppendGlobalInfo(requestParam);

            param.extParams = requestParam;
            DoRequest(routerUrl, BgpCode.TYPE_ROUTER_L2, param, (int code, string msg, BgpResponse response) =>
            {
                //成功
                if (code == BgpCode.SUCC) {
                    // The host-list key is optional. A reply without it reaches onUrlSucc with an
                    // empty list, which Request_L2_Impl treats as no hosts and moves on.
                    if (!string.IsNullOrEmpty(response.data) && response.data.StartsWith(FNPCDD.DD("Fz"))) {
                        IList<string> urls = new List<string>();
                        try {
                            BgpJson<string> respJson = new BgpJsonImpl<string>(response.data);
                            if (respJson.HasKey(FNPCDD.DD("ULhoqn"))) {
                                IList<string> jsonArr = respJson.GetList(FNPCDD.DD("ULhoqn"));
                                if (jsonArr != null && jsonArr.Count > 0) {
                                    foreach (string jsonObject in jsonArr) {
                                        urls.Add(jsonObject);
                                    }
                                }
                            }
                            if (onUrlSucc != null) {
                                onUrlSucc(routerUrl, urls, response);
                            }
                        } catch (Exception e) {
                            // A parse exception is reported as a router failure.
                            FNPCLog.LogAlways(FNPCDD.DD("") + e.Message);
                            if (onnUrlErr != null) {
                                onnUrlErr(routerUrl, response);
                            }
                        }
                    } else {
                        FNPCLog.LogAlways(FNPCDD.DD(""));
                        if (onnUrlErr != null) {
                            onnUrlErr(routerUrl, response);
                        }
                    }
                } else {
                    if (onnUrlErr != null) {
                        onnUrlErr(routerUrl, response);
                    }
                }
            }, new RequestDefault());
        }

        /** 发起 请求 router */
        private void RequestRouter(string traceId, string routerUrl, string mainHost, 
            Action<string/* url*/, IList<string> /* urls*/, BgpResponse> onUrlSucc, Action<string/* url*/, BgpResponse> onnUrlErr)
        {
            // Gives each router two tries. The first failure is logged and DoRequestRouter is
            // called again with the caller's onnUrlErr, so a second failure reaches
            // Request_L2_Impl, which logs again and moves on.
            Action<string/*requestUrl*/, BgpResponse> onnUrlErr2 = (string requestUrl, BgpResponse response) =>
            {
                SendLog(Err_routerList_res, requestUrl, traceId, response);
                DoRequestRouter(routerUrl, mainHost, onUrlSucc, onnUrlErr);
            };
            DoRequestRouter(routerUrl, mainHost, onUrlSucc, onnUrlErr2);
        }
        
        /// <summary>
        /// Treats SUCC and CANCEL as final. On SUCC it saves the host that actually answered
        /// against the main host taken from rawUrl.
        /// </summary>
        private bool IsFinishReq(int code, BgpResponse response)
        {
            if (code == BgpCode.SUCC) {
                //保存
                SaveCacheValidHost(_bgpLinker.GetHost(response.rawUrl), _bgpLinker.GetHost(response.requestUrl));
            }
            return code == BgpCode.SUCC || code == BgpCode.CANCEL;
        }

        private void ExecDelay(Action<object> back, long delayMs)
        {
            _bgpLinker.ExecDelay(back, delayMs);
        }

        private void RetryGo_L0(int requestCout, string curUrl, BgpParam param, HostInfo hostInfo, string traceId, Action<int, string, BgpResponse> back)
        {
            // Re-enters Request_L0 with the incremented count, the same URL and the same trace id.
            ExecDelay((object it) =>
            {
                Request_L0(requestCout, curUrl, param, hostInfo, traceId, back);
            }, param.retryDelayTime);
        }

        private bool HasNet()
        {
            return _bgpLinker.HasNet();
        }

        private void DoRequest(string curUrl, string type, BgpParam param, Action<int, string, BgpResponse> bgpBack)
        {
            DoRequest(curUrl, type, param, bgpBack, this._customeBgpRequest);
        }

        private void DoRequest(string curUrl, string type, BgpParam param, Action<int, string, BgpResponse> bgpBack, IBgpRequest request)
        {
            // Without the async flag the call starts on the calling thread, and its callback may
            // then run before DoRequest returns.
            if (!param.isNeedAsyncRequest) {
				DoRequestImpl(curUrl, type, param, bgpBack, request);
			} else {
                ExecuteAsyncTask((object o) =>
                {
					DoRequestImpl(curUrl, type, param, bgpBack, request);
                });
            }
        }

        private void DoRequestImpl(string curUrl, string type, BgpParam param, Action<int, string, BgpResponse> bgpBack, IBgpRequest request)
        {
            // A null strategy fails at once with an empty response.
            if (request == null) {
                OnBgpBack(bgpBack, BgpCode.FAIL, FNPCDD.DD("bVJ9qtJoqxSvUaSXOLhoOLJ2bejH"), new BgpResponse());
                return;
            }

            long requestStartTime = _bgpLinker.GetCurTimeMS();
            request.DoRequest(curUrl, type, param, (int code, string msg, BgpResponse response) =>
                {
                if (response == null) {
                    response = new BgpResponse();
                } 
                // Overwrites any time the strategy set with the full duration measured here.
                response.time = _bgpLinker.GetCurTimeMS() - requestStartTime;

                // Empty URLs default to curUrl and param.url. IsFinishReq and the stage 0 cache
                // removal rely on rawUrl being the original URL.
                if (IsEmpty(response.requestUrl)) {
                    response.requestUrl = curUrl;
                }
                if (IsEmpty(response.rawUrl)) {
                    response.rawUrl = param.url;
                }
				OnBgpBack(bgpBack, code, msg, response);
			});
        }
        
        //异步执行任务
        private void ExecuteAsyncTask(Action<object> asyncOperation)
        {
            _bgpLinker.ExecuteAsyncTask(asyncOperation);
        }

		private void OnBgpBack(Action<int, string, BgpResponse> back, int code, string msg, BgpResponse response)
		{
			if (back != null) {
				back(code, msg, response);
			}
		}
        
        private bool IsEmpty(string text)
        {
            return text == null || text.Length == 0;
        }

        // 将url 中的host，替换为 newHost
        private string ReplaceHostAndProtol(string url, string host) {
            if (!IsEmpty(host) && !IsEmpty(url)) {
                //host不为空
                string oldHost = _bgpLinker.GetHost(url);
                int index = url.IndexOf(oldHost);
                if (index > 0) {
                    string protol = url.Substring(0, index);
                    string suffix = url.Substring(index + oldHost.Length);
                    url = protol + host + suffix;
                }
            }
            return url;
        }

        private interface ReserveBack
        {
            void OnReserveBack(bool isSucc, string host, string url, BgpResponse response);
        }
    }
}
