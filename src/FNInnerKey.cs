/*
 * Holds the names of internal keys used with global data and FNParam. The const keys are literal
 * flag names, one of which LoadInitCfg reads to skip its request. The static keys get their values
 * from FNPCDD.DD when the class is initialized. FNPCConfigUrl and FNInitCfgManager read them to
 * find host overrides, the test-server flag and endpoint URLs.
 */
namespace CYRARIX
{
    public class FNInnerKey
    {
        /// <summary>
        /// Compile-time flag keys; KEY_CONFIG_DISABLE_FN_REQUEST is read as a bool by LoadInitCfg.
        /// </summary>
        public const string KEY_CONFIG_DISABLE_YD_LOG = "__d_yd_log__";
        public const string KEY_CONFIG_DISABLE_YD_OPEN_APP_LOG = "__d_yd_open_app_log__";
        public const string KEY_CONFIG_DISABLE_YD_REG_USER_LOG = "__d_yd_reg_user_log__";
        public const string KEY_CONFIG_DISABLE_YD_LOGIN_FINISH_LOG = "__d_yd_login_finish_log__";
        public const string KEY_CONFIG_DISABLE_YD_SELECT_SERVER_LOG = "__d_yd_select_server_log__";
        public const string KEY_CONFIG_DISABLE_YD_CREATE_ROLE_LOG = "__d_yd_create_role_log__";
        public const string KEY_CONFIG_DISABLE_YD_ROLE_LEVEL_LOG = "__d_yd_role_level_log__";
        public const string KEY_CONFIG_DISABLE_YD_ENTER_GAME_LOG = "__d_yd_enter_game_log__";
        public const string KEY_CONFIG_DISABLE_FN_REQUEST = "__d_fn_request__";

        /// <summary>
        /// Static rather than const because each value comes from a runtime call; they are assigned
        /// in declaration order at type initialization and are not readonly.
        /// </summary>
        public static string KEY_orderId = FNPCDD.DD("Uu0KYa00Yn");
        public static string KEY_callbackInfoWrap = FNPCDD.DD("ywrXUL0Qyw20UVYpJu0Qbn");
        public static string KEY_needCheckPay = FNPCDD.DD("UVJhqRPkYtP4Afk");
        public static string KEY_isTestServer = FNPCDD.DD("6aP5YaPC5wJNqVJN");
        public static string KEY_hasNetwork = FNPCDD.DD("");
        public static string KEY_startTimeMs = FNPCDD.DD("");
        /// <summary>
        /// Host and log URL keys come in plain and Test pairs; FNPCConfigUrl.Init reads the Test
        /// variant when IsTestServer is true.
        /// </summary>
        public static string KEY_ydUrl = FNPCDD.DD("FtjJbVz");
        public static string KEY_ydUrlTest = FNPCDD.DD("FtjJbV95YaPC");
        public static string KEY_cyrarixHost = FNPCDD.DD("YVHoYL2OUuPC");
        public static string KEY_cyrarixHostTest = FNPCDD.DD("YVHoYL2OUuPCJLJoqn");
        public static string KEY_fnapiHost = FNPCDD.DD("YVHQbLhOUuPC");
        public static string KEY_fnapiHostTest = FNPCDD.DD("YVHQbLhOUuPCJLJoqn");
        /// <summary>
        /// The bgp keys feed BgpClient setup in FNPCConfigUrl.Init; KEY_bgpHostInfos must hold a
        /// delimited list of host entries to be parsed.
        /// </summary>
        public static string KEY_bgpGlobalRouterUrl = FNPCDD.DD("yVqzjw9pyVrX5V7fqLJNJa0X");
        public static string KEY_bgpLogUrl = FNPCDD.DD("yVqz1L78Ja0X");
        public static string KEY_bgpHostInfos = FNPCDD.DD("yVqzWL7oqRhiYV7o");
        public static string KEY_bgpEnable = FNPCDD.DD("yVqzjtHQyV9h");
        public static string KEY_fncfgUrl = FNPCDD.DD("");
        /// <summary>
        /// When set in global data, this URL replaces the init-config endpoint and forces the
        /// request on in LoadInitCfg.
        /// </summary>
        public static string KEY_initcfgUrl = FNPCDD.DD("6tHvYVPVYfJNUn");
        public static string KEY_initInfoUrl = FNPCDD.DD("");
        public static string KEY_adapters = FNPCDD.DD("ytjQbejhb8d");
    }
}
