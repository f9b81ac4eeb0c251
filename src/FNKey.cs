/*
 * Names of the keys the SDK uses in params and in FNGlobalData. Each constant's value equals its
 * name without the KEY_ prefix.
 */
namespace CYRARIX
{
    /// <summary>
    /// These are constants, so code compiled against them holds the string itself. Changing a value
    /// means rebuilding everything that uses it.
    /// </summary>
    public class FNKey
    {
        public const string KEY_aid = "aid";
        public const string KEY_appVersion = "appVersion";
        public const string KEY_callbackInfo = "callbackInfo";
        public const string KEY_cid = "cid";
        public const string KEY_deviceId = "deviceId";
        public const string KEY_deviceName = "deviceName";
        public const string KEY_deviceType = "deviceType";
        /// <summary>
        /// DoCallbackLoginState puts a nested FNParam under this key.
        /// </summary>
        public const string KEY_ext = "ext";
        public const string KEY_fngid = "fngid";
        public const string KEY_fnpid = "fnpid";
        public const string KEY_fnpidraw = "fnpidraw";
        public const string KEY_fnpidunion = "fnpidunion";
        public const string KEY_networkName = "networkName";
        public const string KEY_oid = "oid";
        public const string KEY_operatorName = "operatorName";
        public const string KEY_os = "os";
        public const string KEY_osId = "osId";
        public const string KEY_osVersion = "osVersion";
        public const string KEY_platVersion = "platVersion";
        public const string KEY_price = "price";
        public const string KEY_productDesc = "productDesc";
        public const string KEY_productId = "productId";
        public const string KEY_projectId = "projectId";
        public const string KEY_rid = "rid";
        public const string KEY_roleId = "roleId";
        public const string KEY_roleLevel = "roleLevel";
        public const string KEY_roleName = "roleName";
        public const string KEY_screen = "screen";
        public const string KEY_sdkVersion = "sdkVersion";
        public const string KEY_sdkVersionRaw = "sdkVersionRaw";
        public const string KEY_serverId = "serverId";
        public const string KEY_serverName = "serverName";
        /// <summary>
        /// setOauthData stores uid and userName in FNGlobalData, and login results also carry them.
        /// </summary>
        public const string KEY_uid = "uid";
        public const string KEY_userName = "userName";
    }
}
