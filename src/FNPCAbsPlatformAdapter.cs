using System;

namespace CYRARIX
{
    /// <summary>
    /// Base of the platform adapters: login state and login data.
    /// </summary>
    public class FNPCAbsPlatformAdapter : FNPCAbsAdapter
    {
        private FNParam _loginStateParam;

        // the call whose callback gets the login results
        public void setCallbackLoginState(FNParam param)
        {
            _loginStateParam = param;
        }

        public void setOauthData(FNParam param)
        {
            FNGlobalData.PutFromParamIfNotEmpty(param, FNKey.KEY_uid);
            FNGlobalData.PutFromParamIfNotEmpty(param, FNKey.KEY_userName);
            DoCallback(param, 1, "", null);
        }

        public void DoCallbackLoginState(int code, String msg, String uid, String userName, FNParam ext)
        {
            var data = new FNParam();
            data[FNKey.KEY_uid] = uid;
            data[FNKey.KEY_userName] = userName;
            data[FNKey.KEY_ext] = ext;
            DoCallback(_loginStateParam, code, msg, data);
        }
    }
}
