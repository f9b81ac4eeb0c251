/*
 * Carries API calls to the adapters and routes their answers back. CYRARIXApi stamps each call
 * with a fresh _id_ and the API name, keeps the caller's callback under that id, and passes the
 * param to a client. CYRARIXClientPC hands it on to CYRARIXClientPCImpl, which uses reflection to
 * find registered adapters with a public method named after the API. Results are pushed as JSON
 * through FNInvoker's default callback. When that callback is onCallbackDefault, the _id_ picks
 * out the waiting callback and usually removes it. Adapters must be registered through Add before
 * any call can reach them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace CYRARIX
{
    public abstract class FNClient
    {
        public abstract String invoke(String apiName, FNParam param);

        public abstract bool isSupport(String apiName);

        public abstract void setCallbackDefault(Action<String> callback, String name);
    }

    /// <summary>
    /// The API of the SDK: each call keeps its callback under a new _id_ until the answer with that _id_ comes back.
    /// </summary>
    public class CYRARIXApi<T> where T : FNClient, new()
    {
        /// <summary>
        /// One client and one callback table for each closed type T, shared by every caller of that
        /// type.
        /// </summary>
        private static readonly T client = new T();
        private static readonly Dictionary<String, FNBack> callbacks = new Dictionary<String, FNBack>();
        /// <summary>
        /// Incremented atomically, so concurrent calls never share an id; the first id handed out
        /// is fn_1.
        /// </summary>
        private static long lastId;

        public static String invoke(String apiName, FNParam param, FNBack callback)
        {
            if (param == null)
            {
                param = new FNParam();
            }
            // a model's (ShareItem, ShareData, ...) property values into the map that the adapters read
            if (param.GetType() != typeof(FNParam))
            {
                // Only subclasses take this JSON round trip; the exact type check lets a plain
                // FNParam skip it.
                param.fromJson(param.toJson());
            }
            if (callback != null)
            {
                // For example, the third call made with a callback gets "fn_3". Calls without a
                // callback carry no _id_, so any answer they get finds no callback.
                String id = "fn_" + Interlocked.Increment(ref lastId);
                lock (callbacks)
                {
                    callbacks[id] = callback;
                }
                param["_id_"] = id;
            }
            // Set for every call, after _id_, and overwrites any _api_ the caller put in the
            // param.
            param["_api_"] = apiName;
            return client.invoke(apiName, param);
        }

        public static bool isSupport(String apiName)
        {
            return client.isSupport(apiName);
        }

        protected static void setCallbackDefault(Action<String> callback, String name)
        {
            client.setCallbackDefault(callback, name);
        }

        protected static void onCallbackDefault(String json)
        {
            // The JSON text is turned into an FNParam through its conversion from string.
            FNParam result = json;
            // A result without _id_ looks up the empty key. That key is never registered, so the
            // result is logged and dropped.
            String id = result["_id_"] ?? "";
            FNBack callback;
            lock (callbacks)
            {
                if (!callbacks.TryGetValue(id, out callback))
                {
                    FNPCLog.LogAlways("no callback for: " + json);
                    return;
                }
                // An entry stays when the result has _keep_ true, so one callback can receive
                // several answers. Otherwise the first answer removes it.
                if (!result.get<bool>("_keep_", false))
                {
                    callbacks.Remove(id);
                }
            }
            // Runs outside the lock, so other threads can register or answer while the callback
            // works. A missing code becomes -1.
            callback(result.get<int>("code", -1), result["msg"], result["data"]);
        }
    }

    public class CYRARIXClientPC : FNClient
    {
        public override String invoke(String apiName, FNParam param)
        {
            return CYRARIXClientPCImpl.Invoke(apiName, param);
        }

        public override bool isSupport(String apiName)
        {
            return CYRARIXClientPCImpl.IsSupport(apiName);
        }

        public override void setCallbackDefault(Action<String> callback, String name)
        {
            CYRARIXClientPCImpl.SetCallbackDefault(callback);
        }

        public static String invoke(String apiName, FNBack back = null)
        {
            return CYRARIX.invoke(apiName, null, back);
        }
    }

    /// <summary>
    /// Hands each call to every added adapter that has a public method of the API's name taking one FNParam.
    /// </summary>
    public class CYRARIXClientPCImpl
    {
        private static readonly List<FNPCAbsAdapter> _adapters = new List<FNPCAbsAdapter>();
        private static readonly FNInvoker _invoker = new FNInvoker();

        public static void Add(FNPCAbsAdapter adapter)
        {
            adapter.SetInvoker(_invoker);
            lock (_adapters)
            {
                _adapters.Add(adapter);
            }
        }

        internal static void SetCallbackDefault(Action<String> callback)
        {
            _invoker.callback = callback;
        }

        /// <summary>
        /// Every adapter that has the method runs, in the order the adapters were added. The value
        /// returned is the first non-null result, and later results are dropped. An adapter that
        /// throws is logged, and the loop goes on. If no adapter has the method, the caller gets
        /// null, and an error JSON with code -1 and the call's _id_ goes to the default callback,
        /// so a waiting callback still hears back.
        /// </summary>
        public static String Invoke(String apiName, FNParam param)
        {
            String ret = null;
            bool found = false;
            foreach (FNPCAbsAdapter adapter in Adapters())
            {
                MethodInfo method = FindMethod(adapter, apiName);
                if (method == null)
                {
                    continue;
                }
                found = true;
                try
                {
                    // A result that is not a string becomes null through the as cast.
                    String result = method.Invoke(adapter, new object[] { param }) as String;
                    ret = ret ?? result;
                }
                catch (TargetInvocationException e)
                {
                    // Only errors thrown inside the adapter method arrive wrapped this way and are
                    // caught here.
                    FNPCLog.Error(adapter.GetType().Name + "." + apiName + " error: " + e.InnerException);
                }
            }
            if (!found)
            {
                String msg = "no adapter supports the api: " + apiName;
                FNPCLog.LogAlways(msg);
                _invoker.onCallbackDefault(ResultToJsonStr(param, -1, msg, null));
            }
            return ret;
        }

        public static bool IsSupport(String apiName)
        {
            foreach (FNPCAbsAdapter adapter in Adapters())
            {
                if (FindMethod(adapter, apiName) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Echoes the call's _id_, _keep_ and _api_ so that onCallbackDefault can route the result.
        /// The code goes in as text, for example -1 becomes "-1", and null data becomes an empty
        /// string.
        /// </summary>
        public static String ResultToJsonStr(FNParam param, int code, String msg, FNParam data)
        {
            var result = new FNParam();
            result["code"] = code + "";
            result["msg"] = msg ?? "";
            result["data"] = data == null ? "" : data.toJson();
            result["_id_"] = param == null ? null : param["_id_"];
            result["_keep_"] = param == null ? null : param["_keep_"];
            result["_api_"] = param == null ? null : param["_api_"];
            return result.toJson();
        }

        // on success the adapters get afterInitFinish before the caller's callback
        public static FNBack GetInitBackWrapper(FNBack callback)
        {
            // callback may be null. afterInitFinish goes through Invoke, so if no adapter has that
            // method, an error JSON also reaches the default callback before the caller's callback
            // runs.
            return (code, msg, dataStr) =>
            {
                if (FNCode.isSucc(code))
                {
                    Invoke("afterInitFinish", new FNParam());
                }
                callback?.Invoke(code, msg, dataStr);
            };
        }

        /// <summary>
        /// Returns a snapshot taken under the lock, so an Add during a call cannot change the array
        /// being walked.
        /// </summary>
        private static FNPCAbsAdapter[] Adapters()
        {
            lock (_adapters)
            {
                return _adapters.ToArray();
            }
        }

        // the most derived public method apiName(FNParam)
        private static MethodInfo FindMethod(FNPCAbsAdapter adapter, String apiName)
        {
            if (String.IsNullOrEmpty(apiName))
            {
                return null;
            }
            // Walks from the runtime type up through its base types, so an override in a subclass
            // is found before the base declaration. DeclaredOnly limits each step to the methods
            // that type declares itself.
            for (Type type = adapter.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(apiName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly,
                    null, new Type[] { typeof(FNParam) }, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }
    }

    public class FNInvoker
    {
        /// <summary>
        /// Set through SetCallbackDefault. Until then it is null, and results are only logged.
        /// </summary>
        internal Action<String> callback;

        public void onCallbackDefault(String json)
        {
            if (callback != null)
            {
                callback(json);
            }
            else
            {
                FNPCLog.LogAlways("no default callback: " + json);
            }
        }
    }

    /// <summary>
    /// The SDK calling its own API.
    /// </summary>
    public class CYRARIXWrapper
    {
        public static String invoke(String apiName, FNParam param, FNBack back)
        {
            return CYRARIX.invoke(apiName, param, back);
        }
    }
}
