/*
 * Holds the settings for one request passed to the request layer. These cover the url, the method,
 * which of the L0 to L3 stages may be used, two timeouts and the no-network retry rules. Four
 * dictionaries carry string parameters, objects, headers and files. Every setter assigns a field
 * and returns the same instance, so calls chain, e.g. new
 * BgpParam().SetUrl(u).Method(BgpParam.POST).RequestTimeOut(5000). The public fields and the
 * getters read the same storage, so a value set either way is seen by both.
 */
using System;
using System.Collections.Generic;

namespace CYRARIX
{
    namespace BGP
    {
        public class BgpParam
        {
            /// <summary>
            /// 表示 get 请求
            /// </summary>
            public static readonly string GET = FNPCDD.DD("jCJ5");

            /// <summary>
            /// 表示 post 请求
            /// </summary>
            public static readonly string POST = FNPCDD.DD("5R71Jn");

            /// <summary>
            /// Read by GetUrl and set by SetUrl; it stays null until set, and its form is never
            /// checked.
            /// </summary>
            public string url;//需要访问的地址
            /// <summary>
            /// 是否支持l0的时候就是用本地缓存
            /// </summary>
            public bool isL0UseCache = true;
            /// <summary>
            /// 是否支持l1阶段的地址
            /// </summary>
            public bool isUseL1Bgp = true;
            /// <summary>
            /// 是否支持l2阶段的router请求
            /// </summary>
            public bool isUseL2RouterReq = true;
            /// <summary>
            /// 是否支持l3阶段的httpdns
            /// </summary>
            public bool isUseL3Httpdns = false;

            /// <summary>
            /// 请求方式
            /// </summary>
            public string method = GET;//设置请求方式

            /// <summary>
            /// 是否需要请求url返回之后才能继续操作
            /// </summary>
            public bool isNeedAsyncRequest = false;
            /// <summary>
            /// Both default to 3000 and are private, so only RequestTimeOut/ResponseTimeOut and
            /// their getters reach them; no range is enforced, and zero or negative values are
            /// stored as given.
            /// </summary>
            private int requestTimeOut = 3000;
            private int responseTimeOut = 3000;
            /// <summary>
            /// 遇到无网重试次数最大3次
            /// </summary>
            public int noNetRetryCount = 3;

            /// <summary>
            /// 每次遇到无网重试间隔默认为3000,单位 毫秒
            /// </summary>
            public long retryDelayTime = 3 * 1000;

            /// <summary>
            /// 保存字符串格式的数据
            /// </summary>
            public Dictionary<string, string> extParams = new Dictionary<string, string>();

            /// <summary>
            /// 传递对象格式的数据
            /// </summary>
            public Dictionary<string, System.Object> tagObjs = new Dictionary<string, System.Object>();
            /// <summary>
            /// 保存请求头的数据
            /// </summary>
            public Dictionary<string, string> headers = new Dictionary<string, string>();
            /// <summary>
            /// 保存请求文件参数:key:表示网络请求的接收文件的key，value:本地文件的绝对访问路径
            /// </summary>
            public Dictionary<string, string> files = new Dictionary<string, string>();

            /**
             * 初始化
             */
            public BgpParam()
            {
                // Sets every public flag and retry value to the same defaults the field
                // initializers give and replaces all four dictionaries with new empty ones; url,
                // method and both timeouts keep their initializer values.
                noNetRetryCount = 3;
                retryDelayTime = 3000;
                isL0UseCache = true;
                isUseL1Bgp = true;
                isUseL2RouterReq = true;
                isUseL3Httpdns = false;
                isNeedAsyncRequest = false;
                extParams = new Dictionary<string, string>();
                tagObjs = new Dictionary<string, object>();
                headers = new Dictionary<string, string>();
                files = new Dictionary<string, string>();
            }

            public virtual BgpParam RequestTimeOut(int requestTimeOut)
            {
                this.requestTimeOut = requestTimeOut;
                return this;
            }

            public virtual int GetRequestTimeOut()
            {
                return this.requestTimeOut;
            }

            public virtual BgpParam ResponseTimeOut(int responseTimeOut)
            {
                this.responseTimeOut = responseTimeOut;
                return this;
            }

            public virtual int GetResponseTimeOut()
            {
                return this.responseTimeOut;
            }

            public virtual string GetUrl()
            {
                return url;
            }

            public virtual BgpParam SetUrl(string url)
            {
                this.url = url;
                return this;
            }

            public virtual BgpParam IsL0UseCache(bool isL0UseCache)
            {
                this.isL0UseCache = isL0UseCache;
                return this;
            }

            public virtual BgpParam IsUseL1Bgp(bool isUseL1Bgp)
            {
                this.isUseL1Bgp = isUseL1Bgp;
                return this;
            }

            public virtual BgpParam IsUseL2RouterReq(bool isUseL2RouterReq)
            {
                this.isUseL2RouterReq = isUseL2RouterReq;
                return this;
            }

            public virtual BgpParam IsUseL3Httpdns(bool isUseL3Httpdns)
            {
                this.isUseL3Httpdns = isUseL3Httpdns;
                return this;
            }

            public virtual BgpParam IsNeedAsyncRequest(bool isNeedAsyncRequest)
            {
                this.isNeedAsyncRequest = isNeedAsyncRequest;
                return this;
            }

            /// <summary>
            /// 设置访问方式， get、post、put、delete
            /// </summary>
            public virtual BgpParam Method(string method)
            {
                this.method = method;
                return this;
            }

            /// <summary>
            /// 获取访问方式
            /// </summary>
            public virtual string GetMethod()
            {
                return method;
            }

            public virtual BgpParam NoNetRetryCount(int noNetRetryCount)
            {
                this.noNetRetryCount = noNetRetryCount;
                return this;
            }

            /// <summary>
            /// The int is widened into the long field; the unit is that of retryDelayTime,
            /// milliseconds per its own comment.
            /// </summary>
            public virtual BgpParam RetryDelayTime(int retryDelayTime)
            {
                this.retryDelayTime = retryDelayTime;
                return this;
            }

            /// <summary>
            /// Uses Dictionary.Add, so a key that is already present throws ArgumentException
            /// instead of replacing the value; SetExtParams overwrites instead.
            /// </summary>
            public virtual BgpParam SetExtParam(string key, String value)
            {
                extParams.Add(key, value);
                return this;
            }

            /// <summary>
            /// Adds key and value exactly as SetExtParam does, with the same exception on a
            /// repeated key, and returns this rather than any stored value.
            /// </summary>
            public virtual BgpParam GetExtParam(string key, String value)
            {
                extParams.Add(key, value);
                return this;
            }

            public virtual Dictionary<string, string> GetExtParams()
            {
                return extParams;
            }

            /// <summary>
            /// Copies each entry through the indexer, so existing keys are overwritten without
            /// throwing and the passed dictionary itself is not kept; a null argument throws at the
            /// foreach.
            /// </summary>
            public virtual BgpParam SetExtParams(Dictionary<string, string> extParams)
            {
                foreach (var item in extParams)
                {
                    this.extParams[item.Key] = item.Value;
                }
                return this;
            }

            /// <summary>
            /// SetHeader, SetFile and SetParamObj all use Add, so calling one of them twice with
            /// the same key throws.
            /// </summary>
            public virtual BgpParam SetHeader(string key, string header)
            {
                headers.Add(key, header);
                return this;
            }

            public virtual BgpParam SetFile(string key, string path)
            {
                files.Add(key, path);
                return this;
            }

            public virtual Dictionary<string, string> GetFiles()
            {
                return this.files;
            }

            public virtual Dictionary<string, System.Object> GetParamObjs()
            {
                return this.tagObjs;
            }

            public virtual BgpParam SetParamObj(string key, object value)
            {
                tagObjs.Add(key, value);
                return this;
            }

            /// <summary>
            /// Returns defaultValue only when the key is absent; a key stored with a null value
            /// returns null, not the default.
            /// </summary>
            public virtual System.Object GetParamObj(string key, object defaultValue)
            {
                if (this.tagObjs.ContainsKey(key))
                {
                    return this.tagObjs[key];
                }
                return defaultValue;
            }


            /// <summary>
            /// Indexes directly, so a missing key throws KeyNotFoundException; BgpRequestImpl uses
            /// this form, so the keys it reads must be set first.
            /// </summary>
            public virtual System.Object GetParamObj(string key)
            {
                return this.tagObjs[key];
            }

            public virtual BgpParam SetTagObjs(Dictionary<string, System.Object> @params)
            {
                foreach (var item in @params)
                {
                    tagObjs[item.Key] = item.Value;
                }
                return this;
            }

            public virtual Dictionary<string, string> GetHeaders()
            {
                return headers;
            }

            /// <summary>
            /// A missing key throws KeyNotFoundException; check GetHeaders().ContainsKey first when
            /// a header is optional.
            /// </summary>
            public virtual string GetHeader(string key)
            {
                return headers[key];
            }
        }

    }
}
