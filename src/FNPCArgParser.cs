/*
 * Collects launch parameters for the PC client from the command line and from a small query-string
 * file in the game directory, copying chosen values into FNGlobalData. Init must run first: the
 * command-line pass records the game directory, the file pass reads that directory, and then the
 * stored KEY_fngid is normalized once more. The parsed command-line parameters and their "ext"
 * part stay in two private fields. GetArgsValue, GetArgsUrlWithCheckTestServer and
 * UpdateUrlFromArgs read those fields, checking the main parameters before the ext ones.
 */
using System;
using System.IO;

namespace CYRARIX
{
    /// <summary>
    /// args parser for pc
    /// </summary>
    public class FNPCArgParser
    {
        /// <summary>
        /// Shared instance. The two parameter fields live on it, so the getters see what Init
        /// stored only when they are called through this same object.
        /// </summary>
        public static FNPCArgParser Instance { get { return _instance; } }
        private static readonly FNPCArgParser _instance = new FNPCArgParser();

        /// <summary>
        /// Order matters here. Init_url reads KEY_gameDir, which Init_cmdArgsInner sets. The final
        /// step normalizes KEY_fngid whether it came from the arguments or from the file.
        /// </summary>
        public void Init(FNParam param)
        {
            Init_cmdArgsInner();
            Init_url();
            if (!string.IsNullOrEmpty(FNGlobalData.Get(FNKey.KEY_fngid)))
            {
                FNGlobalData.Put(FNKey.KEY_fngid, ConvertFnpidWithGuessBase(FNGlobalData.Get(FNKey.KEY_fngid)));
            }
        }

        /// <summary>
        /// Parses the process command line into cmdArgsParam and cmdArgsParamExt and copies
        /// selected fields into FNGlobalData. One of two key layouts is chosen by whether a
        /// particular key is present.
        /// </summary>
        private void Init_cmdArgsInner()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args == null)
            {
                args = new string[0];
            }
            for (int i = 0; i < args.Length; i++)
            {
                // Every argument is stored under KEY_cmdArgs with its index appended, including
                // index 0, which .NET fills with the program's own path.
                FNGlobalData.Put(FNPCCommon.KEY_cmdArgs + i, args[i]);
                FNPCLog.Log(FNPCDD.DD("ya08On") + i + FNPCDD.DD("3Mn") + args[i]);
            }
            {
                // startup dir
                if (args.Length > 0)
                {
                    // The current working directory is the default game directory. The argument
                    // scan further down may replace it.
                    FNGlobalData.Put(FNPCCommon.KEY_gameDir, Environment.CurrentDirectory);
                }
            }
            if (args.Length > 1)
            {
                // startup params
                int index = 1;
                // Starting after the program path, walks forward until an argument passes both
                // substring checks. If none does, the loop stops on the last argument and that one
                // is parsed anyway.
                string last = args[index];
                while ((!last.Contains(FNPCDD.DD("O8CV"))
                    || !last.Contains(FNPCDD.DD("Fz")))
                    && (index + 1) < args.Length)
                {
                    index++;
                    last = args[index];
                }
                // Keeps only the text before the first occurrence of the delimiter and appends a
                // closing fragment. The resulting string is assigned straight to an FNParam field,
                // which relies on FNParam's implicit conversion from string.
                string json = last.Split(new string[] { FNPCDD.DD("O8CV") }, StringSplitOptions.RemoveEmptyEntries)[0] + FNPCDD.DD("O8C");
                cmdArgsParam = json;
                // Presence of this key selects the first layout. Otherwise the other layout below
                // is used, with the candidate keys for uid and userName tried in the opposite
                // order.
                if (cmdArgsParam.getDictionary().ContainsKey(FNPCDD.DD("buJvYrPvYwH1qeO")))
                {
                    // uid and userName are written with Put, not PutIfNotEmpty, so in this layout
                    // they are set even when GetParamGuessKV finds nothing.
                    FNGlobalData.Put(FNKey.KEY_uid, FNPCUtil.GetParamGuessKV(cmdArgsParam, new string[] { FNPCDD.DD("buJvYn"), FNPCDD.DD("qthK") }));
                    FNGlobalData.Put(FNKey.KEY_userName, FNPCUtil.GetParamGuessKV(cmdArgsParam, new string[] { FNPCDD.DD("qaPhbVHQUt5"), FNPCDD.DD("UVr2YA") }));
                    // In this layout the whole parsed parameter set, converted back to a string,
                    // becomes KEY_ext. The separate ext parameters are reset to empty, so lookups
                    // that fall back to them find nothing.
                    FNGlobalData.Put(FNKey.KEY_ext, (string)cmdArgsParam ?? "");
                    cmdArgsParamExt = "";
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_deviceId, cmdArgsParam[FNPCDD.DD("YLhK")]);
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_osId, cmdArgsParam[FNPCDD.DD("UuPvYn")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_utm_source, cmdArgsParam[FNPCDD.DD("qaj2auPpqa0lYA")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_advertising_id, cmdArgsParam[FNPCDD.DD("")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_utm_campaign, cmdArgsParam[FNPCDD.DD("qaj2awPQUaSQ6tqi")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_windowName, cmdArgsParam[FNPCDD.DD("qwhiYL7uUVr2YA")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_gameFlag, cmdArgsParam[FNPCDD.DD("Ywr2YtYXytb")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_specLang, cmdArgsParam[FNPCDD.DD("ULriYuJQYw5")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_oauthToken, cmdArgsParam[FNPCDD.DD("ytEuDiPztiio2hTx")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_autoStr, cmdArgsParam[FNPCDD.DD("yaJCUfPCbE")]);
                    FNGlobalData.PutIfNotEmpty(FNPCCommon.KEY_langcode, cmdArgsParam[FNPCDD.DD("ULriYwPpYL5")]);

                    //check launcher dir
                    if (args.Length > 2)
                    {
                        // Searches from the third argument onward and uses the first one that
                        // names an existing directory as the game directory, replacing the
                        // working-directory default.
                        for (int i = 2; i < args.Length; i++)
                        {
                            if (Directory.Exists(args[i]))
                            {
                                FNGlobalData.Put(FNPCCommon.KEY_gameDir, args[i]);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_uid, FNPCUtil.GetParamGuessKV(cmdArgsParam, new string[] { FNPCDD.DD("qthK"), FNPCDD.DD("buJvYn") }));
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_userName, FNPCUtil.GetParamGuessKV(cmdArgsParam, new string[] { FNPCDD.DD("UVr2YA"), FNPCDD.DD("qaPhbVHQUt5") }));
                    // The raw value is normalized by ConvertFnpidWithGuessBase before storing.
                    // KEY_fnpidraw just below keeps an unconverted value from another key.
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_fnpid, ConvertFnpidWithGuessBase(cmdArgsParam[FNPCDD.DD("")]));
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_fngid, cmdArgsParam[FNPCDD.DD("")]);
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_fnpidraw, cmdArgsParam[FNPCDD.DD("YVHz6tjNyab")]);
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_fngid, cmdArgsParam[FNPCDD.DD("YVH86tA")]);
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_cid, cmdArgsParam[FNPCDD.DD("ywhK")]);

                    // In this layout the ext data is a nested value, stored both in global data
                    // and as cmdArgsParamExt so GetArgsValue can fall back to it.
                    FNGlobalData.PutIfNotEmpty(FNKey.KEY_ext, cmdArgsParam[FNPCDD.DD("YaQC")]);
                    cmdArgsParamExt = cmdArgsParam[FNPCDD.DD("YaQC")];
                    // The fngid inside the ext parameters is normalized in place, so later readers
                    // of GetArgsParamExt get the converted form.
                    if (!string.IsNullOrEmpty(cmdArgsParamExt[FNKey.KEY_fngid]))
                    {
                        cmdArgsParamExt[FNKey.KEY_fngid] = ConvertFnpidWithGuessBase(cmdArgsParamExt[FNKey.KEY_fngid]);
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes an id that may arrive in exponent-like form. Nothing changes unless the
        /// marker substring and one of two further substrings are present; those checks run before
        /// lowercasing, so they are case-sensitive.
        /// </summary>
        private string ConvertFnpidWithGuessBase(string fngid)
        {
            if (!string.IsNullOrEmpty(fngid)
                && fngid.Contains(FNPCDD.DD("IE")))
            {
                if (fngid.Contains(FNPCDD.DD("jWX"))
                    || fngid.Contains(FNPCDD.DD("YWX")))
                {
                    fngid = fngid.ToLower();
                    // Splitting on the lowercased 'e' separates the mantissa part (index 0) from a
                    // target length (index 1).
                    string[] strs = fngid.Split('e');
                    fngid = strs[0];
                    fngid = fngid.Replace(FNPCDD.DD("IE"), "");
                    // The target length defaults to 15. It stays 15 when there is no 'e' part, and
                    // when int.Parse fails. For example, a part after 'e' that is not a number
                    // still gives 15.
                    int length = 15;
                    if (strs.Length >= 2)
                    {
                        try
                        {
                            length = int.Parse(strs[1]);
                        }
                        catch (Exception)
                        {
                            length = 15;
                        }
                    }
                    // Padding is appended until the string is longer than the target. With a
                    // length of 15, the loop stops only once the string has more than 15
                    // characters.
                    while (fngid.Length <= length)
                    {
                        fngid += FNPCDD.DD("dn");
                    }
                }
            }
            return fngid;
        }

        /// <summary>
        /// Get cmd args value, with parameters and url's parameters. 
        /// cmd args parameters, then last url's parameters.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetArgsValue(string key)
        {
            // A null or empty key returns "" without consulting either parameter set.
            if (string.IsNullOrEmpty(key))
            {
                return "";
            }
            // The main command-line parameters win. The ext parameters are consulted only when the
            // main value is null or empty; for example, a key present only in ext returns the ext
            // value.
            string dest = cmdArgsParam[key];
            if (!string.IsNullOrEmpty(dest))
            {
                return dest;
            }
            return cmdArgsParamExt[key];
        }

        /// <summary>
        /// Get cmd args as Param.
        /// </summary>
        /// <returns></returns>
        public FNParam GetArgsParam()
        {
            return cmdArgsParam;
        }

        public FNParam GetArgsParamExt()
        {
            return cmdArgsParamExt;
        }

        /// <summary>
        /// Lookup goes through three levels: the main parameters, then the ext parameters, then
        /// defaultUrl. Each FNPCConfigUrl lookup is given "" as its own default, so an empty result
        /// passes on to the next level.
        /// </summary>
        public string GetArgsUrlWithCheckTestServer(string key, string defaultUrl = "")
        {
            if (string.IsNullOrEmpty(key))
            {
                return defaultUrl;
            }
            string ret = FNPCConfigUrl.GetUrlFromParamWithCheckTestServer(cmdArgsParam, key, "");
            if (string.IsNullOrEmpty(ret))
            {
                ret = FNPCConfigUrl.GetUrlFromParamWithCheckTestServer(cmdArgsParamExt, key, "");
            }
            if (string.IsNullOrEmpty(ret))
            {
                ret = defaultUrl;
            }
            return ret;
        }

        /// <summary>
        /// Ext parameters are applied first and the main parameters second, so the main parameters'
        /// URL updates come after the ext ones.
        /// </summary>
        public void UpdateUrlFromArgs()
        {
            FNPCConfigUrl.UpdateUrlFromParamIfNotEmpty(cmdArgsParamExt);
            FNPCConfigUrl.UpdateUrlFromParamIfNotEmpty(cmdArgsParam);
        }

        /// <summary>
        /// Reads a small file from the game directory as a query string and copies recognised
        /// fields into FNGlobalData. Some target keys are filled from several source keys in
        /// sequence.
        /// </summary>
        private void Init_url()
        {
            // Takes its directory from KEY_gameDir, so this path depends on Init_cmdArgsInner
            // having run first.
            string config = FNPCFileUtil.ReadSmallFileString(FNGlobalData.Get(FNPCCommon.KEY_gameDir) + FNPCDD.DD("aLhibujQUL9hYn"));
            //get params -> FNGlobalData
            FNParam configParam = Init_paramsFromUrl(config);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_fngid, FNPCDD.DD("Ywr2YthK"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_fnpid, FNPCDD.DD("beA"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_uid, FNPCDD.DD("qthK"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_userName, FNPCDD.DD("qaPhbVHQUt5"), null);

            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_advertising_id, FNPCDD.DD(""), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_advertising_id, FNPCDD.DD(""), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_utm_campaign, FNPCDD.DD("qaj2yw72bLrvYwg"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_utm_campaign, FNPCDD.DD("qaj2awPpUaSQ6tqi"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_utm_campaign, FNPCDD.DD("qaj2ywr2bLrvYwg"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_utm_campaign, FNPCDD.DD("qaj2awPQUaSQ6tqi"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_utm_source, FNPCDD.DD(""), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_utm_source, FNPCDD.DD("qaj2auPpqa0lYA"), null);

            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_deviceId, FNPCDD.DD("YLhK"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_sdkVersion, FNPCDD.DD("bwj4qVJN"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_rawlog2, FNPCDD.DD("bVruUL78dE"), null);

            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_os, FNPCDD.DD("Uud"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_osVersion, FNPCDD.DD("UuPwYaO"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_osId, FNPCDD.DD("UuPvYn"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_projectId, FNPCDD.DD(""), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_cid, FNPCDD.DD("ywhK"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_aid, FNPCDD.DD("ythK"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNKey.KEY_oid, FNPCDD.DD("UwhK"), null);

            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_windowName, FNPCDD.DD("qwhiYL7uUVr2YA"), null);
            FNGlobalData.PutFromParamIfNotEmpty2(configParam, FNPCCommon.KEY_gameFlag, FNPCDD.DD("Ywr2YtYXytb"), null);

            // The whole parsed set from the file is also kept in global data for later use.
            FNGlobalData.Put(FNPCDD.DD(""), configParam);
        }

        /// <summary>
        /// Parses "k=v&amp;k2=v2" text, optionally preceded by a prefix, into an FNParam. Null or
        /// empty input gives an empty FNParam.
        /// </summary>
        private FNParam Init_paramsFromUrl(string url)
        {
            FNParam retParams = new FNParam();
            if (string.IsNullOrEmpty(url))
            {
                return retParams;
            }
            url = url.Trim();
            string orgParams = url;
            // When the marker is present, only the text between the first and second '?' is used.
            // Input with nothing after the split returns empty parameters.
            if (url.Contains(FNPCDD.DD("Bz")))
            {
                string[] strs = url.Split('?');
                if (strs.Length < 2)
                {
                    return retParams;
                }
                orgParams = strs[1];
            }

            string[] splits = orgParams.Split('&');
            foreach (string spl in splits)
            {
                // Splits on the first '=' only, so a value may itself contain '='. A piece with no
                // '=' becomes a key with an empty value; for "a=1&c", a is "1" and c is "".
                string[] kv = spl.Split(new char[] { '=' }, 2);
                if (kv.Length == 1)
                {
                    retParams[kv[0]] = "";
                }
                else if (kv.Length > 1)
                {
                    // Values are URL-decoded as UTF-8. Keys are used as they appear in the text.
                    retParams[kv[0]] = FNPCUtil.UrlDecode(kv[1], "utf-8");
                }
            }
            return retParams;
        }

        /// <summary>
        /// cmdArgsParamExt holds the secondary (ext) parameters and cmdArgsParam the parsed main
        /// command-line parameters. Both start empty, so the getters return empty sets before Init
        /// runs.
        /// </summary>
        private FNParam cmdArgsParamExt = new FNParam();
        private FNParam cmdArgsParam = new FNParam();
    }
}
