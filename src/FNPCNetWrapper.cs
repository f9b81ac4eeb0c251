/*
 * Sends every GET and POST through one shared IPCNet implementation, which UseBGP swaps for later
 * calls. It also runs a callback after a delay, using a Unity coroutine.
 */
using System.Collections;
using System.Collections.Generic;

namespace CYRARIX
{
    // 封装网络请求
    public class FNPCNetWrapper
    {
        /// <summary>
        /// Starts as FNSampleNet; every Get and Post goes through whichever instance is current at
        /// call time.
        /// </summary>
        private static IPCNet net = new FNSampleNet();

        public static void UseBGP()
        {
            FNPCLog.LogAlways(FNPCDD.DD("qaPhOL08bn"));
            net = new FNSampleNetBGP();
        }

        public static void Get(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null)
        {
            net.Get(url, param, back, retryDelayMs);
        }

        public static void Post(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null)
        {
            net.Post(url, param, back, retryDelayMs);
        }
 
        public static void RunDelay(int seconds, System.Action back = null) 
        {
            // Needs FNPCGlobalBehaviour.Instance to host the coroutine; WaitForSeconds counts
            // scaled time, so Time.timeScale changes the delay.
            FNPCGlobalBehaviour.Instance.StartCoroutine(CoRunDelay(seconds, back));
        }

        /**
         * 等待几秒再执行
         */
        private static IEnumerator CoRunDelay(int seconds, System.Action back = null)
        {
            yield return new UnityEngine.WaitForSeconds(seconds);
            if (back != null)
            {
                back();
            }
        }
    }
}
