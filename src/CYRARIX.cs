/*
 * Wraps the generic API entry point with a one-time setup step. On the first invoke it creates a
 * persistent Unity object that receives default callbacks. It also checks through reflection that
 * a private method of this class still exists; if the method is missing or the lookup throws, it
 * logs a message and carries on. Every call, first or not, is then passed to the base invoke.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace CYRARIX
{
    //[Preserve]这玩意可以阻止类被剥离
    [Preserve]
    public class CYRARIX : CYRARIXApi<CYRARIXClient>
    {
        public const String VERSION_CYRARIX = "3.3.0";

        /// <summary>
        /// Set before the reflection check runs, so the setup and the check happen only on the
        /// first invoke in the process.
        /// </summary>
        private static bool hasInit = false;

        public new static String invoke(String apiName, FNParam param, FNBack callback) {
            if (!hasInit) {
                FNCallbackHolder.Init<CYRARIXClient>();
                hasInit = true;
                var isStripped = false;
                try {
                    // The method name is stored encoded and decoded at run time. Only its absence
                    // matters, and finding it does nothing.
                    var method = typeof(CYRARIX).GetMethod(FNPCDD.DD("JLJoqrPCbVhz"), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (method == null) {
                        isStripped = true;
                    }
                }
                catch (Exception) {
                    isStripped = true;
                }
                if (isStripped) {
                    FNUtil.Log(FNPCDD.DD("IWC2OLQQbNSoqe0vbeShYxSoYLXEIWC2"));
                }
            }
            return CYRARIXApi<CYRARIXClient>.invoke(apiName, param, callback);
        }

        private void TestStrip() {
            // test if strip if you use il2cpp
        }

        /// <summary>
        /// A hidden MonoBehaviour that gives default callbacks a GameObject to be delivered to.
        /// </summary>
        private class FNCallbackHolder : MonoBehaviour {
            private static FNCallbackHolder Instance;
            
            /// <summary>
            /// Does nothing if a holder already exists, so at most one GameObject is created.
            /// </summary>
            internal static void Init<T>() where T: FNClient {
                if (Instance == null) {
                    var go = new GameObject(FNPCDD.DD("AfhWAJ00trT") + typeof(T));
                    var holder = go.AddComponent<FNCallbackHolder>();
                    // Keeps the object, and with it the registered handler, alive across scene
                    // loads.
                    DontDestroyOnLoad(go);
                    // Registers the handler together with the GameObject's name, which is built
                    // from an encoded prefix and the client type name.
                    setCallbackDefault(holder.OnCallbackFN, go.name);
                    Instance = holder;
                }
            }

            private void OnCallbackFN(String str) {
                onCallbackDefault(str);
            }
        }
    }
}
