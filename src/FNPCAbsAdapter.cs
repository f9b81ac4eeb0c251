/*
 * Base class for adapters that sends each result back as JSON. DoCallback optionally logs the
 * result, turns it into a JSON string and hands it to the invoker, which is set through
 * SetInvoker. If no invoker has been set, the JSON is only written to the always-on log.
 */
using System;

namespace CYRARIX
{
    public class FNPCAbsAdapter 
    {
        /// <summary>
        /// Preserve keeps these members from being removed by Unity code stripping even when no
        /// direct reference to them remains.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        private FNInvoker _invoker;

        [UnityEngine.Scripting.Preserve]
        internal void SetInvoker(FNInvoker invoker)
        {
            _invoker = invoker;
        }

        [UnityEngine.Scripting.Preserve]
        private void InvokeCallback(String jsonStr)
        {
            if (_invoker != null) {
                _invoker.onCallbackDefault(jsonStr);
            } else {
                FNPCLog.LogAlways(GetType().Name + FNPCDD.DD("OLhiqV74Y1kE") + jsonStr);
            }
        }

        /// <summary>
        /// The detail log is written only after FNPCLog has found its debug marker file and
        /// switched IsWriteLog on, and never in a demo app.
        /// </summary>
        public void DoCallback(FNParam param, int code, String msg, FNParam data)
        {
            if (FNPCLog.IsWriteLog && !FNPCLog.IsDemoApp) {
                FNPCLog.Log(FNPCDD.DD("Ow0QywXEI1gEyw7KY1kE") + code + FNPCDD.DD("IxS2bwbsOn") + msg + FNPCDD.DD("IxSKyajQ3Mn") + (String)data);
            }
            var jsonStr = CYRARIXClientPCImpl.ResultToJsonStr(param, code, msg, data);
            InvokeCallback(jsonStr);
        }

        /// <summary>
        /// Null and "" both count as empty.
        /// </summary>
        public bool IsEmpty(String str) {
            return str == null || str.Length == 0;
        }
    }
}
