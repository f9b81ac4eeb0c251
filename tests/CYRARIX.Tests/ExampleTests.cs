/*
 * Runs the Example program as a separate dotnet process, feeding it API calls as lines on stdin
 * and reading its stdout back as lines. This drives the SDK through its launcher command-line
 * argument, as a game would. LauncherArg builds that argument from an FNParam. The test checks
 * that the login answer, the pay URL and the log events take their user, device and log URL from
 * the launcher argument. The init param must not supply them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CYRARIX;
using Xunit;

namespace CYRARIX.Tests
{
    /// <summary>The example, as the engine's stand-in, started as its own process.</summary>
    public class ExampleTests
    {
        /// <summary>
        /// Without a workDir each run gets a fresh temporary directory, so files one run writes
        /// never reach another. Closing stdin after the write gives the example its end of input.
        /// Output is read to its end before the 60-second wait, and a trailing CR is trimmed so
        /// line comparisons do not depend on line-ending style.
        /// </summary>
        public static string[] RunExample(string input, string workDir = null, params string[] args)
        {
            workDir = workDir ?? Directory.CreateTempSubdirectory("cyrarix-example").FullName;
            var info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workDir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }
        }

        // the launcher's JSON argument, ended by its marker
        public static string LauncherArg(FNParam values)
        {
            // Sets one more key to "1", then replaces the JSON's closing text with the marker form
            // the launcher argument needs. The assert fails at once if toJson stops ending with
            // the text being replaced.
            values[FNPCDD.DD("buJvYrPvYwH1qeO")] = "1";
            string json = values.toJson();
            Assert.True(json.EndsWith(FNPCDD.DD("O8C")), "launcher marker");
            return json.Substring(0, json.Length - FNPCDD.DD("O8C").Length) + FNPCDD.DD("O8CV");
        }

        [Fact]
        public void LauncherArgumentsGiveTheUserAndSettings()
        {
            // Two listeners keep the sources apart: events must reach ydArgs, whose URL comes from
            // the launcher argument, and ydInit, whose URL comes from the init param, must receive
            // nothing.
            using (var ydInit = new Listener())
            using (var ydArgs = new Listener())
            {
                var launcher = new FNParam();
                launcher[FNPCDD.DD("qthK")] = "u42";
                launcher[FNPCDD.DD("qaPhbVHQUt5")] = "Zoe";
                launcher[FNPCDD.DD("YLhK")] = "device-7";
                launcher[FNInnerKey.KEY_ydUrl] = ydArgs.Url + "/yd";
                var init = Sdk.PlatformParam(FNInnerKey.KEY_ydUrl, ydInit.Url + "/yd",
                    FNPCCommon.KEY_hwPayUrl, "http://127.0.0.1:9/pay", FNPCCommon.KEY_clientSecret, "s");
                // Each stdin line is an API name, a space, then its JSON param. The login answer
                // is looked for among callback lines carrying the _id_ "s" given to
                // setCallbackLoginState.
                string input = "init " + init.toJson() + "\n"
                    + "setCallbackLoginState {\"_id_\":\"s\",\"_keep_\":\"1\"}\n"
                    + "login {\"_id_\":\"l\"}\n"
                    + "pay {\"_id_\":\"p\",\"price\":\"1\"}\n"
                    + "logEnterGame {\"_id_\":\"e\"}\n";

                string[] lines = RunExample(input, null, LauncherArg(launcher));

                Assert.Contains(lines, l => l.StartsWith("init callback code=1 "));
                FNParam login = lines.First(l => l.StartsWith("callback ") && l.Contains("\"_id_\":\"s\"")).Substring("callback ".Length);
                Assert.Equal("1", login["code"]);
                Assert.Equal("u42", ((FNParam)login["data"])[FNKey.KEY_uid]);
                Assert.Equal("Zoe", ((FNParam)login["data"])[FNKey.KEY_userName]);
                // The pay URL starts with the hwPayUrl from init, but its text must also carry the
                // device id from the launcher argument.
                Assert.Contains(lines, l => l.Contains("OpenURL: http://127.0.0.1:9/pay?") && l.Contains("device-7"));
                Assert.NotNull(ydArgs.WaitFor(r => r[FNLogManager.KEY_EVENT] == "enter_game"));
                Assert.Empty(ydInit.Requests);

                // with the init param's test flag, the launcher's test URL
                using (var ydTest = new Listener())
                {
                    // Second run: with isTestServer set to "true" in init, enter_game must go to
                    // the launcher's test URL instead of its normal one.
                    launcher[FNInnerKey.KEY_ydUrlTest] = ydTest.Url + "/yd";
                    init[FNInnerKey.KEY_isTestServer] = "true";
                    RunExample("init " + init.toJson() + "\nlogEnterGame {}\n", null, LauncherArg(launcher));
                    Assert.NotNull(ydTest.WaitFor(r => r[FNLogManager.KEY_EVENT] == "enter_game"));
                }
            }
        }
    }
}
