/*
 * Tests the platform calls that hand work to a browser or launcher, the share model conversions,
 * and a set of utilities: string hiding, reflection helpers, config lookups, file logging, the
 * host bridges and the network wrapper. Opened URLs are seen by capturing trace lines that start
 * with "OpenURL: ". Server URLs point at unused local addresses or at a Listener. Most tests begin
 * with Sdk.Init or Sdk.Reset, since the SDK keeps its state in statics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using CYRARIX;
using CYRARIX.Platform;
using CYRARIX.Share;
using Xunit;

namespace CYRARIX.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Returns the text after the first captured "OpenURL: " prefix, or null when nothing was
        /// opened, which the following assertions then fail on.
        /// </summary>
        private static string Opened(Sdk.Log log)
        {
            string line = log.Lines.FirstOrDefault(l => l.StartsWith("OpenURL: "));
            return line?.Substring("OpenURL: ".Length);
        }

        [Fact]
        public void BrowserCallsOpenTheUrlWithoutALauncherWindow()
        {
            Sdk.Init(Sdk.PlatformParam("hwCustomerServicesUrl", "http://127.0.0.1:9/cs", FNInnerKey.KEY_ydUrl, "http://127.0.0.1:9/yd"));
            FNGlobalData.Put(FNKey.KEY_roleId, "r3");
            // Both API names take the same path. A URL given without a scheme must be opened with
            // one put in front, so "example.test/page" comes out as some scheme followed by
            // "://example.test/page".
            foreach (string api in new[] { "openBrowser", "showbrs" })
            {
                using (var log = new Sdk.Log())
                {
                    var param = new FNParam();
                    param[FNPCDD.DD("qa0X")] = "example.test/page";
                    Assert.Equal(1, Sdk.Call(api, param).code);
                    string url = Opened(log);
                    Assert.EndsWith("://example.test/page", url);
                    Assert.NotEqual("example.test/page", url);
                }
            }
            // Without the URL key, openBrowser answers -1.
            Assert.Equal(-1, Sdk.Call("openBrowser", new FNParam()).code);

            using (var log = new Sdk.Log())
            {
                // The customer-service URL is the one from init with a query added. That query
                // must carry the role id put into global data above.
                Assert.Equal(1, Sdk.Call("hw_api_openCustomerServices", new FNParam()).code);
                string url = Opened(log);
                Assert.StartsWith("http://127.0.0.1:9/cs?", url);
                Assert.Contains("r3", HttpUtility.ParseQueryString(new Uri(url).Query).GetValues(FNPCDD.DD("bV7XY5hK")));
            }
        }

        [Fact]
        public void CallsThatWaitForTheLauncherFailAndNoticesSucceed()
        {
            Sdk.Init(Sdk.PlatformParam(FNInnerKey.KEY_ydUrl, "http://127.0.0.1:9/yd", "hwVKShareUrl", "http://127.0.0.1:9/vk"));
            ShareItem share = ShareFactory.createLink("t", "d", "http://l", "");
            share[FNPCDD.DD("yajCWSWLqQJN")] = FNPCCommon.KEY_vk_moments;
            var webview = new FNParam();
            webview[FNPCDD.DD("6eqmbLrNytfmqa0X")] = "http://127.0.0.1:9/web";
            // No launcher argument was given in this run, so each of these calls must fail with -1
            // and a non-empty message naming the problem.
            var calls = new (string, FNParam)[]
            {
                ("hw_api_uploadEmail", new FNParam()), ("hw_api_socialShare", share),
                ("hw_api_openSdkWebview", webview), ("setCallbackHWCustomerServiceState", new FNParam())
            };
            foreach ((string api, FNParam param) in calls)
            {
                Answer answer = Sdk.Call(api, param);
                Assert.Equal(-1, answer.code);
                Assert.False(string.IsNullOrEmpty(answer.msg), api);
            }
            // A share call with none of the share model's fields fails too.
            Assert.Equal(-1, Sdk.Call("hw_api_socialShare", new FNParam()).code);

            // the share URL handed to the launcher: the VK share setting with the model's fields
            string shared = Sdk.Call("hw_api_socialShare", share).msg;
            string url = ((FNParam)shared.Substring(shared.IndexOf('{')))[FNPCDD.DD("qehCy2nJ")];
            Assert.StartsWith("http://127.0.0.1:9/vk?", url);
            var query = HttpUtility.ParseQueryString(new Uri(url).Query);
            Assert.Equal("t", query["title"]);
            Assert.Equal("http://l", query["link"]);

            // Notices need no reply from the launcher, so they answer 1. The chosen language is
            // afterwards found in FillCommonParam's result.
            Assert.Equal(1, Sdk.Call("notifyRestartGame", new FNParam()).code);
            var language = new FNParam();
            language[FNPCDD.DD("ULriYuJQYw5")] = "de-DE";
            Assert.Equal(1, Sdk.Call("hw_api_selectLanguage", language).code);
            Assert.Equal("de-DE", FNPCCommon.FillCommonParam()[FNPCDD.DD("buShyf7XytH8")]);
        }

        [Fact]
        public void SpecialApisAnswerThroughTheirCodeMapping()
        {
            Sdk.Init(Sdk.PlatformParam(FNInnerKey.KEY_ydUrl, "http://127.0.0.1:9/yd"));
            // Is4399jm is false straight after init and turns true once fnpidraw in global data
            // holds the value set here.
            Assert.False(SpecialApi4399jm.Is4399jm());
            FNGlobalData.Put(FNKey.KEY_fnpidraw, FNPCDD.DD("dlbC"));
            Assert.True(SpecialApi4399jm.Is4399jm());

            // Each call answers with SpecialApiUtil's mapped form of -1, not -1 itself. The code
            // is checked right after each call returns, so these answers arrive before the call
            // ends.
            foreach (Action<FNBack> api in new Action<FNBack>[] { SpecialApi4399jm.ShowOCS, SpecialApi4399jm.ShowAccountSetting,
                SpecialApi4399jm.GetBindInfo, SpecialApi4399jm.IsSupportPay })
            {
                int code = 0;
                api((c, msg, data) => code = c);
                Assert.Equal(SpecialApiUtil.GetRawSpecialCode(-1), code);
            }
            // The mapping turns -2 into 2.
            Assert.Equal(2, SpecialApiUtil.GetRawSpecialCode(-2));
            Assert.Equal(FNPCDD.DD("syx6HH+h"), SpecialApi4399jm.AssiFunc.getNameById(SpecialApi4399jm.AssiFunc.NOTICE));
            // An id with no name gives an empty string rather than null.
            Assert.Equal("", SpecialApi4399jm.AssiFunc.getNameById(7));
        }

        [Fact]
        public void ShareModelsGoToJsonAndBack()
        {
            // ShareItem converts to a JSON string and back through casts to string. The link model
            // writes shareType "link", and title and thumbPath survive the round trip.
            ShareItem link = ShareFactory.createLink("T", "D", "http://x/y", "/tmp/t.png");
            FNParam json = (string)link;
            Assert.Equal("link", json["shareType"]);
            Assert.Equal("http://x/y", json["link"]);
            ShareItem back = (string)link;
            Assert.Equal("T", back.title);
            Assert.Equal("/tmp/t.png", back.thumbPath);

            // ShareData reads url and qrcode from JSON in its constructor and round-trips through
            // string the same way.
            ShareData data = new ShareData("{\"url\":\"http://x\",\"qrcode\":\"abc\"}");
            Assert.Equal("abc", data.qrcode);
            ShareData again = (string)data;
            Assert.Equal("http://x", again.url);
        }
    }

    public class UtilityTests
    {
        [Fact]
        public void HiddenStringsComeBack()
        {
            // DE and DD are inverses, non-ASCII text included. A DEDD built on a different
            // alphabet hides the same text differently but still restores its own output.
            Assert.Equal("héllo wörld!", FNPCDD.DD(FNPCDD.DE("héllo wörld!")));
            var custom = new FNPCDD.DEDD(new string("nSxcRrLeO0GIdP3BAjW15JtayY6UbqFmEQMlKhV8kvD4X2ipz9NoCfwugHsZT7+/".Reverse().ToArray()));
            string hidden = custom.DE("token");
            Assert.NotEqual(FNPCDD.DE("token"), hidden);
            Assert.Equal("token", custom.DD(hidden));
        }

        [Fact]
        public void ReflectionHelpersReachSdkClasses()
        {
            // A custom key in the init param can be read back through GetInitParamValue.
            Sdk.Init(Sdk.PlatformParam(FNInnerKey.KEY_ydUrl, "http://127.0.0.1:9/yd", "marker", "m1"));
            Assert.Equal("m1", FNPCCommon.GetInitParamValue("marker", ""));
            var info = new PlatformInfo();
            // The helpers take the class by its full name as a string. The instance forms act on
            // the given object and the static forms on the class itself; an unknown class makes
            // InvokeStatic return null rather than throw.
            FNPCRefUtil.SetProperty(info, "CYRARIX.PlatformInfo", "fnpidraw", "p1");
            Assert.Equal("p1", FNPCRefUtil.GetProperty(info, "CYRARIX.PlatformInfo", "fnpidraw"));
            Assert.Same(FNPCArgParser.Instance, FNPCRefUtil.GetPropertyStatic("CYRARIX.FNPCArgParser", "Instance"));
            Assert.Equal(info.toJson(), FNPCRefUtil.Invoke(info, "CYRARIX.PlatformInfo", "toJson", new object[0]));
            Assert.Null(FNPCRefUtil.InvokeStatic("CYRARIX.NoSuchClass", "getInitParam", new object[0]));
        }

        [Fact]
        public void CfgGlobalValuesFollowTheirOrder()
        {
            // Order of the lookup: a non-empty given value comes first, then the global stored
            // under the prefix, '#' and the key, then the default. A global starting with
            // 【replace】 overrides even a value given in the param, with that tag removed.
            Sdk.Reset();
            Assert.Equal("def", FNCfgGlobalData.GetFromValueOrGlobal("", "k", "f", "def"));
            FNGlobalData.Put("f#k", "global");
            Assert.Equal("given", FNCfgGlobalData.GetFromValueOrGlobal("given", "k", "f", "def"));
            Assert.Equal("global", FNCfgGlobalData.GetFromParamOrCfgGlobal(new FNParam(), "k", "f"));
            FNGlobalData.Put("f#k", "【replace】forced");
            Assert.Equal("forced", FNCfgGlobalData.GetFromParamOrGlobal(new FNParam { ["k"] = "given" }, "k", "f"));
        }

        [Fact]
        public void FileLogIsWrittenOnlyWithTheDebugFile()
        {
            // The day's log file is written only when fnpclog/fnpc.debug exists in the working
            // directory. The example runs in that directory, and the file name uses today's local
            // date in yyyyMMdd form.
            string on = Directory.CreateTempSubdirectory("cyrarix-log").FullName;
            Directory.CreateDirectory(Path.Combine(on, "fnpclog"));
            File.WriteAllText(Path.Combine(on, "fnpclog", "fnpc.debug"), "");
            ExampleTests.RunExample("init {}\n", on);
            string day = Path.Combine(on, "fnpclog", "fnpc_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("<START>", File.ReadAllText(day));

            string off = Directory.CreateTempSubdirectory("cyrarix-log").FullName;
            Directory.CreateDirectory(Path.Combine(off, "fnpclog"));
            ExampleTests.RunExample("init {}\n", off);
            // Without the flag file, the folder stays empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(off, "fnpclog")));
        }

        [Fact]
        public void BridgeHandsLogsQuitAndPathsToTheHost()
        {
            var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Log lines reach the host callback as a level letter and the message, "I" for
            // LogAlways and "E" for Error. The callback is cleared afterwards so later tests do
            // not feed this queue.
            LogBridge.setCallbackOnLogCSharp((level, msg) => lines.Enqueue(level + " " + msg));
            LogBridge.InitLogToUE();
            FNPCLog.LogAlways("bridge-line");
            FNPCLog.Error("bridge-error");
            Assert.Contains(lines, l => l.StartsWith("I ") && l.EndsWith("bridge-line"));
            Assert.Contains(lines, l => l.StartsWith("E ") && l.EndsWith("bridge-error"));
            LogBridge.setCallbackOnLogCSharp(null);

            int quits = 0;
            // Quit calls the host's quit callback exactly once. setPersistentDataPath changes what
            // persistentDataPath returns.
            UnityEngineBridge.setCallbackOnQuitCSharp(() => quits++);
            UnityEngine.Application.Quit();
            Assert.Equal(1, quits);
            UnityEngineBridge.setPersistentDataPath("/tmp/cyrarix-data");
            Assert.Equal("/tmp/cyrarix-data", UnityEngine.Application.persistentDataPath);

            // The current directory is process-wide, so the old one is restored after the check.
            // Trailing slashes are trimmed because the two paths may differ by one.
            string cwd = Environment.CurrentDirectory;
            CSharpBridge.setSystemCurrentDirectory(Path.GetTempPath());
            Assert.Equal(Path.GetFullPath(Path.GetTempPath()).TrimEnd('/'), Environment.CurrentDirectory.TrimEnd('/'));
            CSharpBridge.setSystemCurrentDirectory(cwd);

            // The byte and encoding helpers round-trip non-ASCII text. Empty input gives an empty
            // array, and null gives an empty string.
            Assert.Equal("ü€", FNSDKPCBridge.ByteToString(FNSDKPCBridge.StringToByte("ü€")));
            Assert.Equal("ü€", FNSDKPCBridge.FixCppToCSharpStringEncode(FNSDKPCBridge.FixCSharpToCppStringEncode("ü€")));
            Assert.Empty(FNSDKPCBridge.StringToByte(""));
            Assert.Equal("", FNSDKPCBridge.FixCppToCSharpStringEncode(null));
            Assert.Equal("", FNPCDeviceUtil.GetMacAddr());
        }

        [Fact]
        public void NetWrapperGetsPostsAndWaits()
        {
            // The handler echoes the method and the value of a, so each answer shows code 1 and "x
            // y" coming back from a GET and a POST alike.
            Sdk.Reset();
            using (var server = new Listener { Handler = r => (200, r.Method + " " + r["a"]) })
            {
                var param = new FNParam();
                param["a"] = "x y";
                var got = new TaskCompletionSource<string>();
                FNPCNetWrapper.Get(server.Url + "/get", param, (code, msg, text) => got.SetResult(code + " " + text));
                Assert.True(got.Task.Wait(10000));
                Assert.Equal("1 GET x y", got.Task.Result);
                var posted = new TaskCompletionSource<string>();
                FNPCNetWrapper.Post(server.Url + "/post", param, (code, msg, text) => posted.SetResult(code + " " + text));
                Assert.True(posted.Task.Wait(10000));
                Assert.Equal("1 POST x y", posted.Task.Result);
            }
            var failed = new TaskCompletionSource<int>();
            // The connection to this local port fails, and the failure reaches the callback as -1.
            // The int array is passed as the call's last argument.
            FNPCNetWrapper.Get("http://127.0.0.1:9/none", null, (code, msg, text) => failed.SetResult(code), new[] { 1 });
            Assert.True(failed.Task.Wait(10000));
            Assert.Equal(-1, failed.Task.Result);

            var watch = Stopwatch.StartNew();
            var delayed = new TaskCompletionSource<bool>();
            // One unit of delay lasts about a second: the callback must come within 5 s, and at
            // least 900 ms after the start.
            FNPCNetWrapper.RunDelay(1, () => delayed.SetResult(true));
            Assert.True(delayed.Task.Wait(5000));
            Assert.True(watch.ElapsedMilliseconds >= 900);
        }
    }
}
