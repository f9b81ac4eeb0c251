/*
 * Drives the platform adapter through the SDK entry points: init, login, pay, quit, release, exit,
 * host choice and init-config fetching. Most tests start with InitWithUser, which puts a launcher
 * file beside the game so that Sdk.Init finds a user, then deletes it. Probe records, through a
 * static counter, whether init reached its after-init step. FNPCConfigUrl and FNGlobalData are
 * static and shared between tests, so the tests that depend on their values call Sdk.Reset first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using CYRARIX;
using CYRARIX.BGP;
using Xunit;

namespace CYRARIX.Tests
{
    /// <summary>
    /// Added to the adapter list so that a test can see whether init ran through to the after-init
    /// callback.
    /// </summary>
    public class Probe : FNPCAbsAdapter
    {
        /// <summary>
        /// This is static, so every check sets it to 0 before calling Init and then expects exactly
        /// 1 after a success or 0 after a failure.
        /// </summary>
        public static int AfterInit;

        public void afterInitFinish(FNParam param)
        {
            AfterInit++;
        }
    }

    public class PlatformTests
    {
        /// <summary>
        /// Every naming form in the first test resolves to this one adapter.
        /// </summary>
        private const string Platform = "FNPC4399PlatformBaseHaiwai";

        // the file FNPCArgParser.Init_url reads, beside the game
        private static string LauncherFile => Environment.CurrentDirectory + FNPCDD.DD("aLhibujQUL9hYn");

        /// <summary>
        /// The file is deleted in finally, even if Init throws. A later Sdk.Init without it then
        /// runs with no user, which the second half of the login test depends on.
        /// </summary>
        public static Answer InitWithUser(FNParam param, string uid = "u1", string userName = "Nick", string dataDir = null)
        {
            // Puts a uid and a user name into the query. The uid key is the same one the
            // init-config request sends it under later in this file.
            File.WriteAllText(LauncherFile, "http://launcher/?" + FNPCDD.DD("qthK") + "=" + uid + "&" + FNPCDD.DD("qaPhbVHQUt5") + "=" + userName);
            try
            {
                return Sdk.Init(param, dataDir);
            }
            finally
            {
                File.Delete(LauncherFile);
            }
        }

        [Fact]
        public void InitFindsThePlatformUnderEachKeyAndAnswersByUser()
        {
            // The platform is named in a different way by each entry: two plain string keys, a
            // JSON array string, a list object, two more encoded keys, and one that puts an
            // adapter instance straight into the adapter list.
            var named = new List<Action<FNParam>>
            {
                p => p["_adapter_"] = Platform,
                p => p[FNPCDD.DD("awrKbrT")] = Platform,
                p => p[FNInnerKey.KEY_adapters] = "[\"" + Platform + "\"]",
                p => p.putObj(FNInnerKey.KEY_adapters, new List<string> { Platform }),
                p => p[FNPCDD.DD("bL9fYwhiAtjQbejhbKHQUtJo")] = Platform,
                p => p[FNPCDD.DD("bL9fYwhiAtjQbejhbKHQUt5")] = "[\"" + Platform + "\"]",
                p => p.putObj(FNPCDD.DD("ytjQbejhbK7M6VJlqed"), new List<FNPCAbsAdapter> { new FNPC4399PlatformBaseHaiwai() }),
            };
            foreach (var name in named)
            {
                var param = new FNParam();
                name(param);
                Probe.AfterInit = 0;
                // The last naming form already stores a list under this key, so the Probe is
                // appended to that list. The other forms get a new list.
                var adapters = param.getObj(FNPCDD.DD("ytjQbejhbK7M6VJlqed")) as List<FNPCAbsAdapter> ?? new List<FNPCAbsAdapter>();
                adapters.Add(new Probe());
                param.putObj(FNPCDD.DD("ytjQbejhbK7M6VJlqed"), adapters);
                Assert.Equal(1, InitWithUser(param).code);
                Assert.Equal(1, Probe.AfterInit);
            }

            // Init has no launcher file here, so it must fail with the native-thread error before
            // the after-init step runs.
            var noUser = Sdk.PlatformParam();
            Probe.AfterInit = 0;
            noUser.putObj(FNPCDD.DD("ytjQbejhbK7M6VJlqed"), new List<FNPCAbsAdapter> { new Probe() });
            Answer failed = Sdk.Init(noUser);
            Assert.Equal(-1, failed.code);
            Assert.Equal(ResultMessage.ERROR_FROM_NATIVE_THREAD, failed.msg);
            Assert.Equal(0, Probe.AfterInit);

            // An unknown adapter name fails with -1. This holds whether the name is a known prefix
            // plus "Missing" or an arbitrary string.
            Answer missing = Sdk.Init(Sdk.PlatformParam("_adapter_", FNPCDD.DD("jKHAAfSXyajVUu02") + "Missing"));
            Assert.Equal(-1, missing.code);
            Assert.Equal(-1, Sdk.Init(Sdk.PlatformParam("_adapter_", "NoSuchPlatform")).code);
        }

        /// <summary>
        /// Setting _keep_ to "1" keeps the callback registered, so it can answer more than one
        /// login. The test below takes two answers from one registration. Answers are queued so the
        /// test can wait for each one with a timeout.
        /// </summary>
        private static BlockingCollection<Answer> LoginState()
        {
            var answers = new BlockingCollection<Answer>();
            var param = new FNParam();
            param["_keep_"] = "1";
            CYRARIX.invoke("setCallbackLoginState", param, (code, msg, data) => answers.Add(new Answer { code = code, msg = msg, data = data }));
            return answers;
        }

        [Fact]
        public void LoginAnswersTheKeptCallback()
        {
            InitWithUser(Sdk.PlatformParam(), "u7", "Ann");
            var answers = LoginState();
            CYRARIX.invoke("login", new FNParam(), null);
            // The answer may arrive after invoke returns, so the test waits up to 5000 ms instead
            // of reading it at once.
            Assert.True(answers.TryTake(out Answer answer, 5000));
            Assert.Equal(1, answer.code);
            Assert.Equal("u7", answer.Data[FNKey.KEY_uid]);
            Assert.Equal("Ann", answer.Data[FNKey.KEY_userName]);

            // Re-initializing without the launcher file leaves no user, so the next login answers
            // -1.
            Sdk.Init(Sdk.PlatformParam());
            answers = LoginState();
            CYRARIX.invoke("login", new FNParam(), null);
            Assert.True(answers.TryTake(out answer, 5000));
            Assert.Equal(-1, answer.code);

            // A user supplied afterwards through setOauthData makes the same kept callback answer
            // a second login with u9 and Bob.
            var oauth = new FNParam();
            oauth[FNKey.KEY_uid] = "u9";
            oauth[FNKey.KEY_userName] = "Bob";
            Assert.Equal(1, Sdk.Call("setOauthData", oauth).code);
            CYRARIX.invoke("login", new FNParam(), null);
            Assert.True(answers.TryTake(out answer, 5000));
            Assert.Equal(1, answer.code);
            Assert.Equal("u9", answer.Data[FNKey.KEY_uid]);
            Assert.Equal("Bob", answer.Data[FNKey.KEY_userName]);
        }

        [Fact]
        public void PayOpensSignedUrl()
        {
            const string payUrl = "http://127.0.0.1:9/pay";
            // Pay needs both the pay URL and the client secret. The two init calls at the end show
            // -1 when either one is missing.
            InitWithUser(Sdk.PlatformParam(FNPCCommon.KEY_hwPayUrl, payUrl, FNPCCommon.KEY_clientSecret, "s3cret"));
            var pay = new FNParam();
            pay[FNKey.KEY_price] = "6";
            pay[FNKey.KEY_productId] = "gem60";
            pay[FNKey.KEY_roleId] = "r1";
            // Log lines are captured only inside this block. The URL that pay opened is read back
            // from its "OpenURL: " line.
            using (var log = new Sdk.Log())
            {
                Assert.Equal(1, Sdk.Call("pay", pay).code);
                string line = log.Lines.First(l => l.StartsWith("OpenURL: "));
                string url = line.Substring("OpenURL: ".Length);
                Assert.StartsWith(payUrl + "?", url);
                var query = HttpUtility.ParseQueryString(new Uri(url).Query);
                Assert.Equal("6", query[FNPCDD.DD("YwJCawfpUVJH")]);
                Assert.Equal("gem60", query[FNPCDD.DD("be0pYeJlqr7vYn")]);
                // The signature input is seven query values joined in this exact order, followed
                // by the client secret. Price "6" and product "gem60" are two of those values.
                // Changing the order changes the hash.
                string signed = query[FNPCDD.DD("yw9vYtHCawhK")] + query[FNPCDD.DD("bwJNqVJNawhK")] + query[FNPCDD.DD("bV7XYJ7vYn")]
                    + query[FNPCDD.DD("be0pYeJlqr7vYn")] + query[FNPCDD.DD("ywpTDX2Lrr8t5pJBLe")] + query[FNPCDD.DD("YwJCawfpUVJH")]
                    + query[FNPCDD.DD("qLh2YaPCytfz")] + "s3cret";
                // The expected value is the lowercase hex MD5 of the UTF-8 bytes.
                string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signed))).ToLowerInvariant();
                Assert.Equal(md5, query[FNPCDD.DD("_9lwkVAT")]);
            }

            InitWithUser(Sdk.PlatformParam(FNPCCommon.KEY_clientSecret, "s3cret"));
            Assert.Equal(-1, Sdk.Call("pay", pay).code);
            InitWithUser(Sdk.PlatformParam(FNPCCommon.KEY_hwPayUrl, payUrl));
            Assert.Equal(-1, Sdk.Call("pay", pay).code);
        }

        [Fact]
        public void SwitchUserQuitsReleaseAndExitDialogAnswer()
        {
            InitWithUser(Sdk.PlatformParam());
            int quits = 0;
            // switchUser must fire the quit callback exactly once.
            UnityEngineBridge.setCallbackOnQuitCSharp(() => quits++);
            CYRARIX.invoke("switchUser", new FNParam(), null);
            Assert.Equal(1, quits);

            // release answers 1 when given no parameter. When the parameter carries a code, that
            // code is echoed, so "5" gives 5.
            Assert.Equal(1, Sdk.Call("release").code);
            var release = new FNParam();
            release[FNPCDD.DD("yw7KYA")] = "5";
            Assert.Equal(5, Sdk.Call("release", release).code);
            Assert.Equal(2, Sdk.Call("showExitDialog").code);
        }

        [Fact]
        public void HostChoiceFollowsTheSettings()
        {
            // Clears earlier settings so only the values set here decide the hosts.
            Sdk.Reset();
            var param = new FNParam();
            param[FNInnerKey.KEY_fnapiHost] = "http://127.0.0.1:1";
            param[FNInnerKey.KEY_cyrarixHost] = "http://127.0.0.1:2";
            param[FNInnerKey.KEY_ydUrl] = "http://127.0.0.1:3/yd";
            param[FNInnerKey.KEY_fnapiHostTest] = "http://127.0.0.1:4";
            param[FNInnerKey.KEY_bgpGlobalRouterUrl] = "http://127.0.0.1:5/router";
            param[FNInnerKey.KEY_bgpLogUrl] = "http://127.0.0.1:6/log";
            FNPCConfigUrl.Init(param);
            Assert.Equal("http://127.0.0.1:1", FNPCConfigUrl.HOST_FNAPI);
            Assert.Equal("http://127.0.0.1:2", FNPCConfigUrl.HOST_CYRARIX);
            Assert.Equal("http://127.0.0.1:3/yd", FNPCConfigUrl.LOG_YD_URL);
            // The init-config URL is built on the fnapi host, not stored separately.
            Assert.StartsWith("http://127.0.0.1:1/", FNPCConfigUrl.FN_INITCFG_URL);
            Assert.Equal(new[] { "http://127.0.0.1:5/router" }, BgpClientProxy.GLOBAL_ROURERS);
            Assert.Equal("http://127.0.0.1:6/log", BgpClientProxy.LOG_URL);

            // With the test-server flag on, fnapi switches to the test host. cyrarix takes the
            // built-in test default and ignores the host given above.
            param[FNInnerKey.KEY_isTestServer] = "true";
            FNPCConfigUrl.Init(param);
            Assert.Equal("http://127.0.0.1:4", FNPCConfigUrl.HOST_FNAPI);
            Assert.Equal(FNPCConfigUrl.DEFAULT_HOST_CYRARIX_TEST, FNPCConfigUrl.HOST_CYRARIX);

            param[FNInnerKey.KEY_isTestServer] = "false";
            // With the flag off, this setting and no explicit cyrarix host select MJ_HOST_1, while
            // fnapi keeps its given host.
            param[FNPCDD.DD("6aPP6E")] = FNPCDD.DD("dA");
            param.getDictionary().Remove(FNInnerKey.KEY_cyrarixHost);
            FNPCConfigUrl.Init(param);
            Assert.Equal(FNPCConfigUrl.MJ_HOST_1, FNPCConfigUrl.HOST_CYRARIX);
            Assert.Equal("http://127.0.0.1:1", FNPCConfigUrl.HOST_FNAPI);

            // a host from the launcher's arguments moves the URLs built on it
            var args = new FNParam();
            args[FNInnerKey.KEY_fnapiHost] = "http://127.0.0.1:7";
            FNPCConfigUrl.UpdateUrlFromParamIfNotEmpty(args);
            Assert.StartsWith("http://127.0.0.1:7/", FNPCConfigUrl.FN_INITCFG_URL);
        }

        [Fact]
        public void InitConfigIsFetchedOnceForAllWaitingCallbacks()
        {
            Sdk.Reset();
            // When requests are disabled, the answer is code 1 with an empty JSON object, and no
            // request is sent.
            FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_FN_REQUEST, "true");
            string disabled = null;
            new FNInitCfgManager().GetInitCfg((code, msg, data) => disabled = code + " " + data);
            Assert.Equal("1 {}", disabled);

            using (var server = new Listener())
            {
                server.Handler = r => (200, "{\"gift\":\"on\"}");
                FNGlobalData.Put(FNKey.KEY_uid, "u5");
                FNGlobalData.Put(FNInnerKey.KEY_initcfgUrl, server.Url + "/initcfg");
                var answers = new BlockingCollection<string>();
                var manager = new FNInitCfgManager();
                // Both callbacks are registered before any answer arrives. Each gets the same
                // result, and the server must see exactly one request, which carries the uid taken
                // from global data.
                manager.GetInitCfg((code, msg, data) => answers.Add(code + " " + data));
                manager.GetInitCfg((code, msg, data) => answers.Add(code + " " + data));
                // Each answer gets up to 10000 ms because it depends on a local HTTP round trip.
                Assert.True(answers.TryTake(out string first, 10000));
                Assert.True(answers.TryTake(out string second, 10000));
                Assert.Equal("1 {\"gift\":\"on\"}", first);
                Assert.Equal(first, second);
                Request request = Assert.Single(server.Requests);
                Assert.Equal("u5", request[FNPCDD.DD("qthK")]);
            }
        }
    }
}
