/*
 * Tests how log events reach two servers: the mkts URL set by hwMktsUrl and the YD URL, each a
 * Listener whose recorded requests are counted by event name. It covers event-name mapping and
 * reply codes, and the include, exclude and single-channel lists. It also covers once-only role
 * logs and daily login logs that persist when Init keeps the data directory, and YD calls that
 * global config flags send or suppress. A game adapter passed in the init param sets one of those
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRARIX;
using Xunit;

namespace CYRARIX.Tests
{
    // a game's adapter that turns the open-app log on: its init runs before the platform's
    public class OpenAppLogOn : FNPCAbsAdapter
    {
        public void init(FNParam param)
        {
            FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_OPEN_APP_LOG, "false");
        }
    }

    public class LogTests
    {
        /// <summary>
        /// Field names and values used below, read back through DD when the class loads.
        /// </summary>
        private static readonly string EventKey = FNPCDD.DD("6eqmbLrNytfmUL78awJwYtHC1Vr2YA");
        private static readonly string MktsEvent = FNPCDD.DD("YaYhU8jmUVr2YA");
        private static readonly string MktsExt = FNPCDD.DD("bwhn");
        private static readonly string SelectServer = FNPCDD.DD("5wJNqVJN");
        private static readonly string CreateRole = FNPCDD.DD("Au0hyajhaf0pUL5");
        private static readonly string HwStorage = FNPCDD.DD("6eqhqVJiqL9pYz");
        private static readonly string DayFormat = FNPCDD.DD("FahHF5fPYLA");

        /// <summary>
        /// Builds a reply JSON with the given code under one key. The mkts server's default 200
        /// counts as success, and the test shows 500 counting as failure.
        /// </summary>
        public static string MktsReply(int code)
        {
            var reply = new FNParam();
            reply[FNPCDD.DD("yw7KYA")] = code + "";
            return reply.toJson();
        }

        private static Listener Mkts()
        {
            return new Listener { Handler = r => (200, MktsReply(200)) };
        }

        /// <summary>
        /// Puts the event name under EventKey and the rest as key/value pairs. A trailing odd
        /// argument is dropped.
        /// </summary>
        private static FNParam Event(string name, params string[] kv)
        {
            var param = new FNParam();
            param[EventKey] = name;
            for (int i = 0; i + 1 < kv.Length; i += 2) param[kv[i]] = kv[i + 1];
            return param;
        }

        /// <summary>
        /// Counts every recorded mkts request whose event field equals the name, earlier ones
        /// included.
        /// </summary>
        private static int Count(Listener server, string eventName)
        {
            return server.Requests.Count(r => r[MktsEvent] == eventName);
        }

        [Fact]
        public void HwEventLogsReachTheMktsUrl()
        {
            using (var mkts = Mkts())
            using (var yd = new Listener())
            {
                var map = new FNParam();
                map["level_up"] = "lvl";
                // The convert map renames level_up to lvl before sending. The event's other params
                // reach the server as JSON in the MktsExt field.
                Sdk.Init(Sdk.PlatformParam("hwMktsUrl", mkts.Url + "/mkts", FNInnerKey.KEY_ydUrl, yd.Url,
                    FNPCCommon.KEY_hwEventNameConvertMap, map.toJson()));

                Assert.Equal(1, Sdk.Call("hw_api_eventLog", Event("level_up", "gold", "5")).code);
                // eventLog answers only after its request is recorded, so Single can run straight
                // after the call.
                Request request = Assert.Single(mkts.Requests);
                Assert.Equal("lvl", request[MktsEvent]);
                Assert.Equal("5", ((FNParam)request[MktsExt])["gold"]);
                Assert.Equal(1, Sdk.Call("hw_api_logEventLog", Event("open_shop")).code);
                Assert.Equal(1, Count(mkts, "open_shop"));

                // eventLogReal reports the server's result. A reply code other than 200 and an
                // HTTP error status both give -1.
                mkts.Handler = r => (200, MktsReply(500));
                Assert.Equal(-1, Sdk.Call("hw_api_eventLogReal", Event("buy")).code);
                mkts.Handler = r => (503, "");
                Assert.Equal(-1, Sdk.Call("hw_api_eventLogReal", Event("buy")).code);
            }
        }

        [Fact]
        public void MktsListsDecideWhatIsSent()
        {
            using (var mkts = Mkts())
            {
                // The manager is used directly. The include list holds a, b, just and launcher;
                // exclude removes b; c was never included; launcher is kept for the launcher
                // channel. So only a and just reach the mkts server, yet every call still answers
                // 1.
                Sdk.Reset();
                var settings = new FNParam();
                settings["hwMktsUrl"] = mkts.Url;
                settings[FNPCCommon.KEY_hwIncludeMktsLog] = "a,b,just,launcher";
                settings[FNPCCommon.KEY_hwExcludeMktsLog] = "b";
                settings[FNPCCommon.KEY_hwJustMktsLog] = "just";
                settings[FNPCCommon.KEY_hwJustLauncherLog] = "launcher";
                var manager = new MktsLogManager();
                manager.Init(settings);
                var codes = new List<int>();
                foreach (string name in new[] { "a", "b", "c", "just", "launcher" })
                {
                    var done = new System.Threading.Tasks.TaskCompletionSource<int>();
                    manager.SendLog(name, new FNParam(), (code, msg, data) => done.SetResult(code));
                    Assert.True(done.Task.Wait(10000));
                    codes.Add(done.Task.Result);
                }
                Assert.All(codes, c => Assert.Equal(1, c));
                Assert.Equal(new[] { "a", "just" }, mkts.Requests.Select(r => r[MktsEvent]).OrderBy(n => n));
            }
        }

        [Fact]
        public void RoleLogsKeepTheirOnceRules()
        {
            using (var mkts = Mkts())
            using (var yd = new Listener())
            {
                // Level logs are listed for levels 10 and 20 only.
                FNParam init = Sdk.PlatformParam("hwMktsUrl", mkts.Url, FNInnerKey.KEY_ydUrl, yd.Url,
                    FNPCCommon.KEY_hwLevelLogList, "[\"10\",\"20\"]");
                Sdk.Init(init);
                // Turning YD logging off leaves only mkts requests to count. Init resets global
                // data, so the flag is put again after each init below.
                FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_LOG, "true");
                var server = new FNParam();
                server[FNKey.KEY_serverId] = "s1";

                // Select server sends its own event plus one with an empty event name. After a
                // re-init on the same data directory the empty-name one is not sent again, so its
                // once rule is stored on disk.
                Sdk.Call("logSelectServer", server);
                Assert.NotNull(mkts.WaitFor(r => r[MktsEvent] == SelectServer));
                Assert.NotNull(mkts.WaitFor(r => r[MktsEvent] == ""));
                Assert.Equal(1, Count(mkts, ""));

                Sdk.Init(init, Sdk.DataDir);
                FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_LOG, "true");
                Sdk.Call("logSelectServer", server);
                Assert.Equal(1, Count(mkts, ""));

                // Create role is sent once through invoke. Calling eventLog with the same name
                // still answers 1 but adds no second request, as the count below confirms.
                CYRARIX.invoke("logCreateRole", new FNParam(), null);
                Assert.NotNull(mkts.WaitFor(r => r[MktsEvent] == CreateRole));
                Assert.Equal(1, Sdk.Call("hw_api_eventLog", Event(CreateRole)).code);

                // the disabled YD log answers these calls first: wait for the mkts requests instead
                var level = new FNParam();
                level[FNKey.KEY_roleLevel] = "10";
                // Level 10 is listed, so exactly one more request is awaited. Level 11 and the
                // pay-finish call then add only one more between them.
                int sent = mkts.Requests.Count + 1;
                CYRARIX.invoke("logRoleLevel", level, null);
                Assert.NotNull(Sdk.Wait(() => mkts.Requests.Count == sent ? mkts : null));
                level[FNKey.KEY_roleLevel] = "11";
                CYRARIX.invoke("logRoleLevel", level, null);

                Assert.Equal(1, Sdk.Call("func_logPayFinish", new FNParam()).code);
                Assert.Equal(sent + 1, mkts.Requests.Count);
                Assert.Equal(1, Count(mkts, CreateRole));

                var exclude = new FNParam();
                // This re-init starts a fresh data directory, which would let create role go out
                // again. A count still at 1 after it shows that the inner-event exclude list stops
                // it.
                exclude.from(init);
                exclude[FNPCCommon.KEY_hwExcludeInnerEventLog] = "[\"" + CreateRole + "\"]";
                Sdk.Init(exclude);
                FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_LOG, "true");
                CYRARIX.invoke("logCreateRole", new FNParam(), null);
                Assert.Equal(1, Sdk.Call("hw_api_eventLogReal", Event("sync")).code);
                Assert.Equal(1, Count(mkts, CreateRole));
            }
        }

        [Fact]
        public void LoginDayLogsGoOnceADay()
        {
            using (var mkts = Mkts())
            using (var yd = new Listener())
            {
                FNParam init = Sdk.PlatformParam("hwMktsUrl", mkts.Url, FNInnerKey.KEY_ydUrl, yd.Url);
                Sdk.Reset();
                // The daily keys are stored as yesterday in the stored date format, so today's
                // login counts as a new day.
                string yesterday = DateTime.Now.AddDays(-1).ToString(DayFormat);
                var storage = new StorageHelper(HwStorage);
                storage.Save(FNPCDD.DD("UuSmYLrCYA") + FNPCDD.DD("awy"), yesterday);
                // The role's daily key ends with its role id, r1.
                storage.Save(FNPCDD.DD("bV7XY59pYwhijLrHbfPQqVJIYaK") + FNPCDD.DD("awy") + "r1", yesterday);
                string dataDir = Sdk.DataDir;

                // The init with a user sends one daily log and the role login adds one more, two
                // in all. A second init on the same data directory finds today's date stored and
                // sends nothing more.
                PlatformTests.InitWithUser(init, dataDir: dataDir);
                Assert.NotNull(mkts.WaitFor(r => true));
                var role = new FNParam();
                role[FNKey.KEY_roleId] = "r1";
                Assert.Equal(1, Sdk.Call("hw_api_logRoleLoginLog", role).code);
                Assert.Equal(2, mkts.Requests.Count);

                PlatformTests.InitWithUser(init, dataDir: dataDir);
                Assert.Equal(1, Sdk.Call("hw_api_logRoleLoginLog", role).code);
                Assert.Equal(2, mkts.Requests.Count);
            }
        }

        [Fact]
        public void YdLogsPostUnlessDisabled()
        {
            using (var yd = new Listener())
            using (var mkts = Mkts())
            {
                FNParam init = Sdk.PlatformParam(FNInnerKey.KEY_ydUrl, yd.Url + "/yd", "hwMktsUrl", mkts.Url);
                // Adapters under this init key run their init during SDK init; this one turns the
                // open-app log on.
                init.putObj(FNPCDD.DD("ytjQbejhbK7M6VJlqed"), new List<FNPCAbsAdapter> { new OpenAppLogOn() });
                Assert.Equal(1, PlatformTests.InitWithUser(init).code);
                Assert.NotNull(yd.WaitFor(r => r[FNLogManager.KEY_EVENT] == "open_app"));
                var names = new Dictionary<string, string>
                {
                    { "logEnterGame", "enter_game" }, { "logCreateRole", "create_role" }, { "logRoleLevel", "role_level" },
                    { "logSelectServer", "select_server" }
                };
                foreach (var item in names)
                {
                    var param = new FNParam();
                    param[FNKey.KEY_roleId] = "r9";
                    CYRARIX.invoke(item.Key, param, null);
                    Request request = yd.WaitFor(r => r[FNLogManager.KEY_EVENT] == item.Value);
                    Assert.NotNull(request);
                    Assert.Equal("POST", request.Method);
                    // Each role log is a POST carrying the role id under its own field.
                    Assert.Equal("r9", request[FNPCDD.DD("bV7XY5hK")]);
                }

                Assert.Equal(1, Sdk.Call("logFinishGuiderEvent", new FNParam { [FNKey.KEY_roleId] = "r9" }).code);
                // The guider event's request has an empty event name and is found by r9 among its
                // values.
                Assert.NotNull(yd.WaitFor(r => r[FNLogManager.KEY_EVENT] == "" && r.Values.Values.Any(v => v != null && v.Contains("r9"))));

                // By default the login-finish log is off, and the answer's message names it. With
                // its flag set to false the call succeeds. Setting the general YD flag to true
                // then stops enter_game, and the pause gives any request time to arrive before the
                // counts.
                Assert.Contains("login_finish", Sdk.Call("logLoginFinish").msg);
                FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_LOGIN_FINISH_LOG, "false");
                Assert.Equal(1, Sdk.Call("logLoginFinish", new FNParam()).code);
                FNGlobalData.Put(FNInnerKey.KEY_CONFIG_DISABLE_YD_LOG, "true");
                CYRARIX.invoke("logEnterGame", new FNParam(), null);
                System.Threading.Thread.Sleep(300);
                Assert.Equal(1, yd.Requests.Count(r => r[FNLogManager.KEY_EVENT] == "login_finish"));
                Assert.Equal(1, yd.Requests.Count(r => r[FNLogManager.KEY_EVENT] == "enter_game"));
            }
        }
    }
}
