/*
 * Runs SDK startup. init stores the parameters, registers four built-in adapters, then loads
 * further adapters named in the parameters by building them through reflection. If loading fails,
 * the init callback receives code -1 and the error text. Otherwise the platform init is started
 * through CYRARIX.invoke. Adapters whose name matches one of the inner prefixes are required: if
 * one fails to load, init is aborted. Any other adapter that fails is only logged. The last inner
 * adapter that is registered also supplies the platform version through a static field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Scripting;

namespace CYRARIX
{
    [Preserve]
    public class FNSDKPC 
    {
        
        public static String VERSION = "1.3.8.1";
        
        public static String BUILD   = "20240118";

        /// <summary>
        /// Shared with getInitParam, which creates an empty one if init has not run yet.
        /// </summary>
        private static FNParam param;

        [Preserve]
        public static void init(FNParam param = null, FNBack callback = null)
        {
            if (param == null) {
                param = new FNParam();
            }
            FNSDKPC.param = param;
            
            FNPCLog.LogAlways(FNPCDD.DD("jKH1jR2AANSw") + VERSION + FNPCDD.DD("az") + BUILD);
            FNPCLog.LogAlways(FNPCDD.DD("W5H0Jr7AAJ0S11kE") + param.toJson());
            
            // The built-in adapters are registered before the configured ones, so they come first
            // in the registration order.
            FNPCGlobalBehaviour.Instance.Init();
            // ------------ inner ----------
            CYRARIXClientPCImpl.Add(new InnerAdapterInfo()); // inner adapter
            CYRARIXClientPCImpl.Add(new InnerAdapterBase()); // inner adapter
            CYRARIXClientPCImpl.Add(new InnerAdapterCircleLife()); // inner adapter
            CYRARIXClientPCImpl.Add(new InnerAdapterYDLog()); // inner adapter
            // ------------ adapter ----------
            String error = parseAdapterToInitialization(param);
            // On both paths the result goes through this wrapper, so the caller's callback is
            // always reached through it.
            FNBack callbackWrapper = CYRARIXClientPCImpl.GetInitBackWrapper(callback);
            if (!String.IsNullOrEmpty(error)) {
                FNPCLog.LogAlways(FNPCDD.DD("6tHvqxShb80pblkE") + error);
                callbackWrapper(-1, error, param);
            } else {
                // init platform sdk
                CYRARIX.invoke(FNPCDD.DD("6tHvqn"), param, callbackWrapper);
            }
        }

        [Preserve]
        public static FNParam getInitParam()
        {
            if (param == null) {
                param = new FNParam();
            }
            return param;
        }

        /// <summary>
        /// On success it returns the adapter and an empty errMsg. On failure it returns null and a
        /// message. The type name is an encoded namespace prefix followed by adapterClassName.
        /// </summary>
        private static FNPCAbsAdapter reflectAdapter(String adapterClassName, out String errMsg) {
            Type clazz = null;
            try {
                clazz = Type.GetType(FNPCDD.DD("AfhWAJ00txg") + adapterClassName);
            } catch (Exception e) {
                errMsg = FNPCDD.DD("bVJVULJlqxS5FaShGn") + adapterClassName + FNPCDD.DD("GWShb80pblkE") + e.GetType() + FNPCDD.DD("Ixn") + e.Message;
                return null;
            }
            if (clazz == null) {
                errMsg = FNPCDD.DD("UV7COLYpqtHKOLPXyaPoORY35CjIIE") + adapterClassName;
                return null;
            }
            try {
                // Without a public parameterless constructor GetConstructor returns null, and the
                // Invoke call then throws into the catch below.
                ConstructorInfo constructor = clazz.GetConstructor(new System.Type[]{});
                object instance = constructor.Invoke(new object[]{});
                if (instance != null) {
                    // Rejects types that do not derive from FNPCAbsAdapter instead of letting a
                    // cast throw.
                    if (typeof(FNPCAbsAdapter).IsAssignableFrom(instance.GetType())) {
                        errMsg = "";
                        return (FNPCAbsAdapter) instance;
                    } else {
                        errMsg = FNPCDD.DD("ytjQbejhbMSVUuOEyw9QbudEUVr2YWn") + adapterClassName + FNPCDD.DD("OLhoOLHpqxSL1hScAt0oAtjQbejhbMSpyVvhyuA");
                        return null;
                    }
                }
            } catch (Exception e) {
                errMsg = FNPCDD.DD("yu0hyajhOn") + adapterClassName + FNPCDD.DD("OLJNbV7N3Mn") + e.GetType() + FNPCDD.DD("Ixn") + e.Message;
                return null;
            }
            errMsg = FNPCDD.DD("yu0hyajhOn") + adapterClassName + FNPCDD.DD("OLhibujQUVPhOLYQ6tz");
            return null;
        }

        /// <summary>
        /// Returns an error message only when an inner adapter fails to load. Every other early
        /// return carries no error text, so init goes on to the platform invoke.
        /// </summary>
        private static String parseAdapterToInitialization(FNParam param)
        {
            // Adapter instances may be passed in directly as objects, alongside class names taken
            // from several keys.
            var adapters = (List<FNPCAbsAdapter>) param.getObj(FNPCDD.DD("ytjQbejhbK7M6VJlqed"));
            var adapterClass = (List<String>) param.getObj(FNPCDD.DD("ytjQbejhb8d"));
            // Class names from this key are read both as a stored list object and through
            // GetListFromParam; both sets are kept.
            var adapterClass0 = FNPCUtil.GetListFromParam(param, FNPCDD.DD("ytjQbejhb8d"));
            if (adapterClass0 != null && adapterClass0.Count > 0) {
                if (adapterClass == null) {
                    adapterClass = new List<String>();
                }
                adapterClass.AddRange(adapterClass0);
            }
            
            var adapterClassKeyVal = FNPCUtil.GetParamGuessKV(param, FNPCDD.DD("awrKyaSCYa0m"), FNPCDD.DD("awrKbrT"));
            if (!String.IsNullOrEmpty(adapterClassKeyVal)) {
                if (adapterClass == null) {
                    adapterClass = new List<String>();
                }
                // A single name given under either of the two keys is inserted at the front, so it
                // is loaded before the other names.
                adapterClass.Insert(0, adapterClassKeyVal);
            }
            
            // This key holds a list in text form; ParseList splits it into names, which are added
            // at the end.
            var adaptersClassKeyVal1 = FNPCUtil.GetParamGuessKV(param, FNPCDD.DD("bL9fYwhiAtjQbejhbKHQUtJo"), FNPCDD.DD("bL9fYwhiAtjQbejhbKHQUt5"));
            if (!String.IsNullOrEmpty(adaptersClassKeyVal1)) {
                var adapterClassKeyVal1 = FNPCUtil.ParseList(adaptersClassKeyVal1);
                if (adapterClassKeyVal1 != null && adapterClassKeyVal1.Count > 0) {
                    if (adapterClass == null) {
                        adapterClass = new List<String>();
                    }
                    adapterClass.AddRange(adapterClassKeyVal1);
                }
            }
            
            if (adapters == null && adapterClass == null) {
                return FNPCDD.DD("");
            }

            if (adapterClass != null && adapterClass.Count > 0) {
                if (adapters == null) {
                    adapters = new List<FNPCAbsAdapter>();
                }
                foreach (var adpName in adapterClass)
                {
                    String error;
                    var adp = reflectAdapter(adpName, out error);
                    if (adp != null && String.IsNullOrEmpty(error)) {
                        adapters.Add(adp);
                    } else {
                        // A failing inner adapter stops the loop at once, so names after it are
                        // not loaded.
                        if (isInner(adpName)) {
                            return FNPCDD.DD("HyMUHUisHUVoHy+zAtjQbejhbitKXFMCv1kE") + error + FNPCDD.DD("IxSiytfhOcCE") + adpName + FNPCDD.DD("OA");
                        } else {
                            FNPCLog.Error(FNPCDD.DD("yu0hyajhOLrKyaSCYaOEYa0NUuOsOn") + error);
                        }
                    }
                }
            }

            if (adapters == null || adapters.Count == 0) {
                return FNPCDD.DD("");
            }
            
            var hasAdapter   = false;
            var initAdapter  = null as FNPCAbsAdapter;
            // Every adapter is registered. If several are inner adapters, the last one is used for
            // the version lookup.
            foreach (var adp in adapters)
            {
                var adpClassName = adp.GetType().Name;
                if (isInner(adpClassName)) {
                    initAdapter = adp;
                    hasAdapter  = true;
                }
                FNPCLog.LogAlways(FNPCDD.DD("AtjKORrKyaSCYaOsOn") + adpClassName);
                CYRARIXClientPCImpl.Add(adp);
            }

            if (!hasAdapter) {
                return FNPCDD.DD("");
            }
            
            try
            {
                // Reads a public static field by its encoded name. If the type lacks that field,
                // GetField returns null, the call throws, and the catch below logs the failure
                // without stopping init.
                String platformVersion = (string) initAdapter.GetType().GetField(FNPCDD.DD("JKJW5ChB1E")).GetValue(null);
                
                FNGlobalData.Put(FNKey.KEY_platVersion, platformVersion);
                
                // The SDK version is a prefix, then VERSION, then a separator, then the platform
                // version, and it is stored under both keys.
                String sdkVersion = FNPCDD.DD("YE") + VERSION + FNPCDD.DD("Ian") + platformVersion;
                FNGlobalData.Put(FNKey.KEY_sdkVersion, sdkVersion);
                FNGlobalData.Put(FNKey.KEY_sdkVersionRaw, sdkVersion);
            } catch (Exception e) {
                FNPCLog.LogAlways(FNPCDD.DD("YwJCOeSXyaAEqVJNbwhpUMSVythXOxE") + initAdapter.GetType().Name + FNPCDD.DD("OrYr5hP01CHm5R9SJRYB5KCEYa0NUuOsOn") + e.GetType() + FNPCDD.DD("Ixn") + e.Message);
            }

            return FNPCDD.DD("");
        }

        /// <summary>
        /// Compares names case-insensitively against two prefixes. Null or empty names never match.
        /// </summary>
        private static bool isInner(String name) {
            if (String.IsNullOrEmpty(name)) {
                return false;
            }
            name = name.ToLower();
            return name.StartsWith(FNPCDD.DD("jKHAAfSXyajVUu02").ToLower()) || name.StartsWith(FNPCDD.DD("jKHAULrCYV7NUA").ToLower());
        }
    }
}
