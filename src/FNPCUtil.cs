/*
 * Small helpers shared across the SDK: clock reads, a shell command runner, param lookups and
 * parsing, URL helpers, a lazy singleton base, file reads and a key-value store. StorageHelper
 * reads the whole JSON file on each call and rewrites it on each save, under one lock shared by
 * all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Web;

namespace CYRARIX
{
    public class FNPCUtil
    {
        /// <summary>
        /// The routing keys that CYRARIXApi and ResultToJsonStr add; RemoveFNParamInnerKey strips
        /// them, as FNLogManager does before posting.
        /// </summary>
        private static readonly String[] INNER_KEYS = { "_id_", "_keep_", "_api_" };

        public static long GetMilliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static long GetSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static bool IsEmpty(String str)
        {
            return String.IsNullOrEmpty(str);
        }

        // the output of a shell command
        public static String RunCmd(String cmd)
        {
            // Every NT-based Windows reports Win32NT; every other platform runs the command
            // through /bin/sh.
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var info = new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // ArgumentList passes cmd as a single argument after /c or -c, so the shell receives
            // it as one command string.
            info.ArgumentList.Add(windows ? "/c" : "-c");
            info.ArgumentList.Add(cmd);
            try
            {
                using (Process process = Process.Start(info))
                {
                    // Only standard output is read; standard error is not redirected. The output
                    // is read to the end before WaitForExit, so the child cannot stall on a full
                    // pipe.
                    String output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception e)
            {
                FNPCLog.Error("RunCmd error: " + e.Message);
                // A failure to start gives "", the same result as a command that prints nothing.
                return "";
            }
        }

        public static String GetDateTimeNowStr(String format)
        {
            return DateTime.Now.ToString(format);
        }

        public static String GetLangCode()
        {
            // For example "en-US", or "" under the invariant culture.
            return CultureInfo.CurrentCulture.Name;
        }

        // the first value of these keys that is not empty
        public static String GetParamGuessKV(FNParam param, params String[] keys)
        {
            // Keys are tried in order. A null param, null keys, or only empty values all give ""
            // rather than null.
            if (param != null && keys != null)
            {
                foreach (String key in keys)
                {
                    String value = param[key];
                    if (!String.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
            return "";
        }

        // a JSON array or a comma list
        public static List<String> ParseList(String text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return new List<String>();
            }
            text = text.Trim();
            // Text starting with [ is parsed as a JSON array. Otherwise it is split on commas, and
            // items are trimmed with empty ones dropped, so " a, ,b " gives ["a", "b"].
            if (text.StartsWith("["))
            {
                return FNParam.parseList<String>(text);
            }
            var list = new List<String>();
            foreach (String item in text.Split(','))
            {
                if (item.Trim().Length > 0)
                {
                    list.Add(item.Trim());
                }
            }
            return list;
        }

        public static List<String> GetListFromParam(FNParam param, String key)
        {
            String value = param == null ? null : param[key];
            // Returns null when param[key] is null, but an empty list when the value is "", so
            // absent and empty stay distinct.
            return value == null ? null : ParseList(value);
        }

        public static Dictionary<String, String> GetDictionaryFromParam(FNParam param, String key)
        {
            var map = new Dictionary<String, String>();
            String value = param == null ? null : param[key];
            if (!String.IsNullOrEmpty(value))
            {
                // A non-empty value is parsed by FNParam, and its pairs are copied into a new map;
                // a missing or empty value gives an empty map.
                foreach (var item in new FNParam(value).getDictionary())
                {
                    map[item.Key] = item.Value;
                }
            }
            return map;
        }

        public static void RemoveFNParamInnerKey(FNParam param)
        {
            if (param != null)
            {
                foreach (String key in INNER_KEYS)
                {
                    // Removes the keys from the param's own dictionary, so the caller's param is
                    // changed.
                    param.getDictionary().Remove(key);
                }
            }
        }

        public static String UrlDecode(String text, String encoding)
        {
            // encoding is a name such as "utf-8"; Encoding.GetEncoding throws for a name it does
            // not know.
            return HttpUtility.UrlDecode(text, Encoding.GetEncoding(encoding));
        }

        public static String MD5(String text)
        {
            return BGP.Md5Utils.CalculateMD5(text);
        }

        public static String ToUrlFull(String url, FNParam param)
        {
            return FNPCNet.ToUrl(url, param);
        }
    }

    public class FNAbsSingleton<T> where T : new()
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so each T is created once, on first access to
        /// Instance, even when threads access it at the same time.
        /// </summary>
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return _instance.Value; }
        }
    }

    public class FNPCTimeManager : FNAbsSingleton<FNPCTimeManager>
    {
        // nothing sets a server time: the clock's
        public long GetServerSeconds()
        {
            return FNPCUtil.GetSeconds();
        }
    }

    public class FNPCFileUtil
    {
        public static String ReadSmallFileString(String path)
        {
            try
            {
                // A missing file and a read error both give "", so StorageHelper starts from empty
                // data.
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
            catch (Exception e)
            {
                FNPCLog.Error("ReadSmallFileString " + path + ": " + e.Message);
                return "";
            }
        }
    }

    /// <summary>
    /// Values kept in a JSON file of this name under the engine's persistent data path.
    /// </summary>
    public class StorageHelper
    {
        private static readonly object _lock = new object();
        private readonly String _name;

        public StorageHelper(String name)
        {
            _name = name;
        }

        private String FilePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, _name); }
        }

        // a null value removes the key
        public void Save(String key, String val)
        {
            lock (_lock)
            {
                // Reads, changes and rewrites the whole file under a static lock shared by every
                // StorageHelper, so two saves in this process cannot lose each other's keys.
                FNParam data = FNPCFileUtil.ReadSmallFileString(FilePath);
                if (val == null)
                {
                    data.getDictionary().Remove(key);
                }
                else
                {
                    data[key] = val;
                }
                // Creates the folder if it is missing; WriteAllText then replaces the whole file.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, data.toJson());
            }
        }

        public String Get(String key, String def)
        {
            lock (_lock)
            {
                // Reads the file on every call with no caching; a missing key returns def.
                String value = ((FNParam)FNPCFileUtil.ReadSmallFileString(FilePath))[key];
                return value ?? def;
            }
        }
    }
}
