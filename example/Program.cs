// The start: plays the part of the C++ engine that hosts the SDK, through its bridge classes.
// Reads one call a line from standard input:
//   init <json>        FNSDKPCBridge.FNSDKPC_init
//   isSupport <api>    FNSDKPCBridge.isSupportCSharp
//   <api> <json>       FNSDKPCBridge.invokeCSharp
// and prints every return, callback and log line. The program's own arguments are the launcher's.
using System;
using System.IO;
using System.Threading;
using CYRARIX;

public static class Program
{
    private static readonly object _lock = new object();
    private static DateTime _lastOutput = DateTime.UtcNow;

    private static void Print(string line)
    {
        lock (_lock)
        {
            Console.WriteLine(line);
            _lastOutput = DateTime.UtcNow;
        }
    }

    public static void Main(string[] args)
    {
        LogBridge.setCallbackOnLogCSharp((level, msg) => Print("log [" + level + "] " + msg));
        UnityEngineBridge.setCallbackOnQuitCSharp(() => Print("quit"));
        UnityEngineBridge.setPersistentDataPath(Path.Combine(Environment.CurrentDirectory, "persistent"));
        FNSDKPCBridge.setCallbackDefaultCSharp(json => Print("callback " + json));

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (command == "init")
            {
                FNSDKPCBridge.FNSDKPC_init(rest, (code, msg, data) =>
                    Print("init callback code=" + code + " msg=" + msg + " data=" + data));
            }
            else if (command == "isSupport")
            {
                Print("isSupport " + rest + ": " + FNSDKPCBridge.isSupportCSharp(rest));
            }
            else
            {
                Print("return " + command + ": " + FNSDKPCBridge.invokeCSharp(command, rest.Length == 0 ? "{}" : rest));
            }
        }

        // the answers come from other threads: wait until they have stopped for a while
        while (true)
        {
            lock (_lock)
            {
                if (DateTime.UtcNow - _lastOutput > TimeSpan.FromSeconds(3))
                {
                    return;
                }
            }
            Thread.Sleep(100);
        }
    }
}
