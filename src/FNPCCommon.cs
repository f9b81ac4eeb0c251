/*
 * Holds the key names and default values for the PC configuration, plus two helpers. GetInitParam
 * fetches initialization parameters through a reflective static call. FillCommonParam stamps
 * identity and language fields from FNGlobalData onto a parameter set. The keys that call
 * FNPCDD.DD are computed during type initialization, so they can't be constants. FNPCArgParser
 * uses several of them to store launch values.
 */
using System.Web;

namespace CYRARIX
{
    /// <summary>
    /// pc config keys. e.g. from info.xml
    /// </summary>
    public class FNPCCommon
    {
        /// <summary>
        /// Config key names written as plain literals, usable in switch cases and attributes
        /// because they are const.
        /// </summary>
        public const string KEY_hwMktsUrl = "hwMktsUrl";
        public const string KEY_hwTranslateUrl = "hwTranslateUrl";
        public const string KEY_hwTranslateBatchUrl = "hwTranslateBatchUrl";
        public const string KEY_hwUploadImageUrl = "hwUploadImageUrl";
        public const string KEY_hwUploadEmailUrl = "hwUploadEmailUrl";
        public const string KEY_hwCustomerServicesUrl = "hwCustomerServicesUrl";
        public const string KEY_hwCustomerServicesWidth = "hwCustomerServicesWidth";
        public const string KEY_hwCustomerServicesHeight = "hwCustomerServicesHeight";
        public const string KEY_hwVKShareUrl = "hwVKShareUrl";

        public static string VERSION = "1.1.18";
        public static string BUILD = "20231020";

        /// <summary>
        /// These keys are produced by a method call at type initialization. Code that compares
        /// against them must use these fields rather than copies of their text.
        /// </summary>
        public static string KEY_clientSecret = FNPCDD.DD("yw7wOlTL9sZrpZAR");
        public static string KEY_currencyCode = FNPCDD.DD("yuJNbVJiyuhcUwjh");
        public static string KEY_defaultCurrencyCode = FNPCDD.DD("");
        public static string KEY_specLang = FNPCDD.DD("buShyC9QUVb");
        public static string KEY_oauthToken = FNPCDD.DD("UwrfqLQ5Uw2hUE");
        public static string KEY_autoStr = FNPCDD.DD("yaJCUfPCbE");

        public static string KEY_advertising_id = FNPCDD.DD("ytjwYa0C6aPvUVqm6tA");
        public static string KEY_utm_campaign = FNPCDD.DD("qaj2awPQUaSQ6tqi");
        public static string KEY_utm_source = FNPCDD.DD("qaj2auPpqa0lYA");
        public static string KEY_rawlog2 = FNPCDD.DD("bVruUL78dE");
        public static string KEY_langcode = FNPCDD.DD("ULriYwPpYL5");
        public static string KEY_gameFlag = FNPCDD.DD("Ywr2Y5YXytb");

        public static string KEY_windowName = FNPCDD.DD("qwhiYL7u1Vr2YA");
        public static string KEY_cmdArgs = FNPCDD.DD("ywfKAa08bz");
        public static string KEY_cmdArgsAll = FNPCDD.DD("ywfKAa08bCrXUn");
        public static string KEY_gameDir = FNPCDD.DD("Ywr2Y5jvbE");

        // platform params
        public static string KEY_hwConversionIdMap = FNPCDD.DD("6eqcUwHwYa0o6t7iWtjPyan");
        public static string KEY_hwTwitterConvIdMap = FNPCDD.DD("6eq5qwhCqLJNAw7iqKhK1trz");
        public static string KEY_hwJustMktsLog = FNPCDD.DD("6eqGqaPC1t2CbC9pYz");
        public static string KEY_hwIncludeMktsLog = FNPCDD.DD("6eq0UVPXqtjh1t2CbC9pYz");
        public static string KEY_hwExcludeMktsLog = FNPCDD.DD("6eqrFLPXqtjh1t2CbC9pYz");
        public static string KEY_hwJustLauncherLog = FNPCDD.DD("6eqGqaPC1LrfUVPkYa0dUwb");
        public static string KEY_hwIncludeLauncherLog = FNPCDD.DD("6eq0UVPXqtjh1LrfUVPkYa0dUwb");
        public static string KEY_hwExcludeLauncherLog = FNPCDD.DD("6eqrFLPXqtjh1LrfUVPkYa0dUwb");
        public static string KEY_google = FNPCDD.DD("Yw7pYw9h");
        public static string KEY_facebook = FNPCDD.DD("");
        public static string KEY_twitter = FNPCDD.DD("qeqvqejhbE");
        public static string KEY_vk_moments = FNPCDD.DD("qV2mUt72YtHCbz");
        public static string KEY_hwExcludeInnerEventLog = FNPCDD.DD("6eqrFLPXqtjhWtHiYa0rqVJiqR9pYz");
        public static string KEY_hwEventNameConvertMap = FNPCDD.DD("6eqrqVJiqRHQUtJcUwHwYa0C1trz");
        public static string KEY_hwLevelLogList = FNPCDD.DD("6eqdYaYhUR9pYC9vbuA");
        public static string KEY_hwPayUrl = FNPCDD.DD("6eqAyahJbVz");

        /// <summary>
        /// Default service URLs, presumably used when no configured URL is supplied.
        /// </summary>
        public static string DEFAULT_MKTS_URL = FNPCDD.DD("6ejCbedsIN726ujoIlAo31hoFWHlUwCpytjoIuy9IwQuauqh6tjfytHmYaYhU8A");
        public static string DEFAULT_TRANSLATE_URL = FNPCDD.DD("");
        public static string DEFAULT_TRANSLATE_BATCH_URL = FNPCDD.DD("6ejCbedsIN7CbVribw9QqLJoI8PoYwr2YaPlYtHCYaOiyw72IujNytHoULrCYW72bfjNytHoULrCY50QqLPk");
        public static string DEFAULT_UPLOAD_IMAGE_URL = FNPCDD.DD("6ejCbedsIN7QIlAo31hhUMHlUwCpbwj4IwqQUt5pqaSXUwrKawh2Yz");
        public static string DEFAULT_UPLOAD_EMAIL_URL = FNPCDD.DD("6ejCbedsIN7zyNfKYtfpIlAo31hhUMHlUwCpbVJoIwqXUw0QUx7KYuPXYN7M6tHKjtfQ6tzi6ej2Un");
        public static string DEFAULT_CUSTOMER_SERVICES_URL = FNPCDD.DD("6ejCbedsIN7zyNfKYtfpIlAo31h8UL7Mytziyw72Iu0hbN78UL7MytzpYLqoULbp6LJXbxHkqLfX");
        public static string DEFAULT_VK_SHARE_URL = FNPCDD.DD("");


        /// <summary>
        /// Looks up the initialization parameters through a static method invoked by reflection.
        /// The result is accepted only if it is an FNParam or a derived type. A null or differently
        /// typed result logs an error and yields a new empty FNParam, so callers never receive
        /// null. Nothing is cached, so each call invokes the method again.
        /// </summary>
        public static FNParam GetInitParam()
        {
            object ret = FNPCRefUtil.InvokeStatic(FNPCDD.DD("AfhWAJ00txHL1hPRWfSc"), FNPCDD.DD("YwJCWtHvqrSQbVr2"), new object[] { });
            if (ret != null && typeof(FNParam).IsAssignableFrom(ret.GetType()))
            {
                return (FNParam)ret;
            }
            FNPCLog.Error(FNPCDD.DD("jKHAACPpUtfpUMHeYaj0UVhC5LrNytCkGWSVythXIE"));
            return new FNParam();
        }

        /// <summary>
        /// Reads one string value from a fresh GetInitParam result, returning defVal when
        /// get&lt;string&gt; finds none.
        /// </summary>
        public static string GetInitParamValue(string key, string defVal)
        {
            return GetInitParam().get<string>(key, defVal);
        }

        /// <summary>
        /// Writes the common fields into the given parameter set and returns that same instance,
        /// creating one when null is passed. Existing entries under the same keys are overwritten
        /// by the current FNGlobalData values.
        /// </summary>
        public static FNParam FillCommonParam(FNParam param = null)
        {
            if (param == null)
            {
                param = new FNParam();
            }
            param[FNPCDD.DD("YVH86tA")] = FNGlobalData.Get(FNKey.KEY_fngid);
            param[FNPCDD.DD("")] = FNGlobalData.Get(FNKey.KEY_fnpid);
            param[FNPCDD.DD("qthK")] = FNGlobalData.Get(FNKey.KEY_uid);
            param[FNPCDD.DD("UuPvYn")] = FNGlobalData.Get(FNKey.KEY_osId);

            param[FNPCDD.DD("bV7XY5hK")] = FNGlobalData.Get(FNKey.KEY_roleId);
            param[FNPCDD.DD("")] = FNGlobalData.Get(FNKey.KEY_serverId);
            param[FNPCDD.DD("YLhK")] = FNGlobalData.Get(FNKey.KEY_deviceId);
            param[FNPCDD.DD("bVhK")] = FNGlobalData.Get(FNKey.KEY_rid);

            param[FNPCDD.DD("buShyf7XytH8")] = FNGlobalData.Get(KEY_specLang);
            // When no language is stored under KEY_specLang, FNPCUtil.GetLangCode supplies the
            // value, so an empty stored value falls back to that code.
            if (string.IsNullOrEmpty(param[FNPCDD.DD("buShyf7XytH8")]))
            {
                param[FNPCDD.DD("buShyf7XytH8")] = FNPCUtil.GetLangCode();
            }

            return param;
        }
    }
}
