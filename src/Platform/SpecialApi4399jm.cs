/*
 * Holds the names of platform-specific API calls, the parameter keys and result codes they use,
 * and static wrappers that make those calls. The platform check compares the platform id reported
 * by the client, cached in SpecialApiUtil, with a fixed value. Each Show helper only picks an
 * AssiFunc id and hands it to ShowAssiFunc, which puts the id as text under KEY_ASSI_FUNCS and
 * invokes the assist-function API. ShowAssiFunc and the account, bind-info and pay wrappers all
 * rewrite the returned code with GetRawSpecialCode before calling the optional callback. AssiFunc
 * groups the numeric ids and maps each one to a label.
 */
using System;
using CYRARIX.Share;
using CYRARIX.Image;

namespace CYRARIX.Platform
{
    /// <summary>
    /// 4399girl 平台专属接口。
    /// </summary>
    public class SpecialApi4399jm
    {

        /// <summary>
        /// 辅助功能版本号
        /// </summary>
        public const string Ssjj_ASSI_API_VERSION = "3.7.6.0";

        /// <summary>
        /// SDK 版本号
        /// </summary>
        public const string Ssjj_SDK_API_VERSION = "3.7.14.0";

        #region api func

        /// <summary>
        /// 查询一组辅助功能是否可用，不用登陆即可用（需要在初始化成功后调用）
        /// <para>SDK param.putStringArray("pellador_api_assi_funcs", new String[] {"1001", "1002"});</para>
        /// <para>返回数据结构(给unity层):</para>
        /// <para>{</para>
        /// <para>"1001":true,</para>
        /// <para>"1002":true</para>
        /// <para>}</para>
        /// </summary>
        public const string API_4399CheckAssiSupportFunc = "4399CheckAssiFupportFunc";

        /// <summary>
        /// 请求当前游戏的二维码图片（需要在登陆成功后调用）
        /// </summary>
        public const string API_4399LoginByQRCodeFunc = "4399LoginByQRCodeFunc";

        /// <summary>
        /// 确认扫码登陆（需要在登陆成功后调用）
        /// </summary>
        public const string API_4399ConfirmQRCodeLoginFunc = "4399ConfirmQRCodeLoginFunc";

        /// <summary>
        /// 用户分享
        /// </summary>
        public const string API_4399Share = "4399Share";

        /// <summary>
        /// 上传图片(需要用户授权才能使用)
        /// </summary>
        public const string API_4399UploadPictureFunc = "4399UploadPictureFunc";

        /// <summary>
        /// 辅助功能(含各种界面)
        /// </summary>
        public const string API_4399AssiSupportFunc = "4399AssiSupportFunc";

        #endregion

        #region api func for Senseless
        /// <summary>
        /// 无痕账户管理页
        /// </summary>
        public const string API_4399SenselessAccountSetFunc = "4399SenselessAccountSetFunc";

        /// <summary>
        /// 获得绑定状态接口
        /// </summary>
        public const string API_4399SenselessGetBindInfo = "4399SenselessGetBindInfo";

        /// <summary>
        /// 判断该平台的支付接入方式
        /// </summary>
        public const string API_4399SenselessIsSupportPay = "4399SenselessIsSupportPay";
        #endregion

        #region param defines

        /// <summary>
        /// 请求辅助功能列表返回，成功
        /// </summary>
        public const int CODE_pellador_GET_ASSI_SUPPORT_LIST_SUCCEED = 1;

        /// <summary>
        /// 请求辅助功能列表返回，失败
        /// </summary>
        public const int CODE_pellador_GET_ASSI_SUPPORT_LIST_FAILED = 0;

        /// <summary>
        /// 可在param中携带字段请求辅助功能列表
        /// </summary>
        public const string KEY_ASSI_FUNCS = "pellador_api_assi_funcs";

        /// <summary>
        /// 携带上传整体进度
        /// </summary>
        public const string KEY_UPLOAD_LOADING_TOTAL_FUNCS = "pellador_api_upload_loading_total_funcs";

        /// <summary>
        /// 携带上传当前进度（调用1次返回<= 1次）
        /// </summary>
        public const string KEY_UPLOAD_LOADING_CURRENT_FUNCS = "pellador_api_upload_loading_current_funcs";
        #endregion

        #region param of web view for login entry by qrcode scan

        /// <summary>
        /// 请求当前游戏的二维码图片 url 请求地址
        /// </summary>
        public const string PARAM_KEY_QRC_URL = "pellador_param_qrc_url";

        #endregion

        #region param for share
        /// <summary>
        /// 用户分享标题
        /// </summary>
        public const string PARAM_KEY_SHARE_ITEM_TITLE = "pellador_param_share_item_title";

        /// <summary>
        /// 用户分享描述
        /// </summary>
        public const string PARAM_KEY_SHARE_ITEM_DESC = "pellador_param_share_item_desc";

        /// <summary>
        /// 用户分享超链接
        /// </summary>
        public const string PARAM_KEY_SHARE_ITEM_LINK = "pellador_param_share_item_link";

        /// <summary>
        /// 用户分享图片地址
        /// </summary>
        public const string PARAM_KEY_SHARE_ITEM_IMAGE_PATH = "pellador_param_share_item_image_path";

        /// <summary>
        /// 用户参数按个数添加参数至分享出去的超链接中。
        /// </summary>
        public const string PARAM_KEY_SHARE_ITEM_IS_ADD_PARMS = "pellador_param_share_item_is_add_params";

        /// <summary>
        /// 用户分享类型
        /// </summary>
        public const string PARAM_KEY_SHARE_TYPE = "pellador_param_share_type";
        #endregion

        #region param for upload picture

        /// <summary>
        /// 获取上传图片的路径字段
        /// </summary>
        public const string PARAM_KEY_UPLOAD_PICTURE = "pellador_param_upload_picture";
        /// <summary>
        /// 是否将获得的图片压缩到指定质量（100）
        /// </summary>
        public const string PARAM_KEY_UPLOAD_IS_SHRINK = "pellador_param_upload_is_shrink";
        #endregion

        #region param for Senseless
        /// <summary>
        /// 如果添加微信登陆时有此字段则获得无痕账号绑定信息
        /// </summary>
        public const string PARAM_KEY_SENSELESS_GET_BINDINFO = "pellador_param_get_bindinfo";
        #endregion

        #region fn callback msg code defines
        /// <summary>
        /// 返回无痕账号未绑定创建角色的特指msgCode
        /// </summary>
        public const int CODE_SUCCESS_SENSELESS_UNBIND = 4;
        /// <summary>
        /// 返回无痕账号已绑定创角的特指msgCode
        /// </summary>
        public const int CODE_SUCCESS_SENSELESS_BINDED = 5;
        #endregion

        #region callback code defines
        /// <summary>
        /// 成功
        /// </summary>
        public const int CODE_SUCCEED = 1;
        /// <summary>
        /// 失败
        /// </summary>
        public const int CODE_FAILED = 0;
        /// <summary>
        /// 取消
        /// </summary>
        public const int CODE_CANCLE = 2;
        /// <summary>
        /// 处理中
        /// </summary>
        public const int CODE_LOADING = 3;
        /// <summary>
        /// 支持支付
        /// </summary>
        public const int CODE_PAY_SUPPORT = 1;
        /// <summary>
        /// 不支持支付
        /// </summary>
        public const int CODE_PAY_NOT_SUPPORT = 2;
        #endregion

        /// <summary>
        /// 是否是 4399girl
        /// </summary>
        public static Boolean Is4399jm()
        {
            // The reported id is fetched once and cached by SpecialApiUtil, then compared with the
            // value FNPCDD.DD returns. The result is true only on an exact, case-sensitive string
            // match.
            return SpecialApiUtil.IsFNPidRaw(FNPCDD.DD("dlbC"));
        }

        /// <summary>
        /// 2003在线客服平台
        /// </summary>
        public static void ShowOCS(FNBack callback)
        {
            // Like every Show helper below, this only supplies a fixed AssiFunc id. The invocation
            // and the code mapping all happen in ShowAssiFunc, so changes to the call path belong
            // there.
            SpecialApi4399jm.ShowAssiFunc(SpecialApi4399jm.AssiFunc.SHOW_OCS, callback);
        }

        /// <summary>
        /// 3001用户中心平台
        /// </summary>
        public static void ShowWebUser(FNBack callback)
        {
            // Passes WEB_USER, which is 3001, so the platform reads the string "3001" from
            // KEY_ASSI_FUNCS.
            SpecialApi4399jm.ShowAssiFunc(SpecialApi4399jm.AssiFunc.WEB_USER, callback);
        }

        /// <summary>
        /// 3002社区论坛
        /// </summary>
        public static void ShowWebBBS(FNBack callback)
        {
            SpecialApi4399jm.ShowAssiFunc(SpecialApi4399jm.AssiFunc.WEB_BBS, callback);
        }

        /// <summary>
        /// 3004游戏平台
        /// </summary>
        public static void ShowWebHome(FNBack callback)
        {
            SpecialApi4399jm.ShowAssiFunc(SpecialApi4399jm.AssiFunc.WEB_HOME, callback);
        }

        /// <summary>
        /// 3006礼包领取
        /// </summary>
        public static void ShowWebGift(FNBack callback)
        {
            SpecialApi4399jm.ShowAssiFunc(SpecialApi4399jm.AssiFunc.WEB_GIFT, callback);
        }

        /// <summary>
        /// 5001论坛
        /// </summary>
        public static void ShowSociety(FNBack callback)
        {
            // SHOW_SOCIETY is 5001, so the request carries "5001". The wrapper adds no login or
            // initialisation check of its own.
            SpecialApi4399jm.ShowAssiFunc(SpecialApi4399jm.AssiFunc.SHOW_SOCIETY, callback);
        }

        /// <summary>
        /// AssiFunc
        /// </summary>
        /// <example>
        /// SpecialApi4399jm.AssiFunc.NOTICE
        /// </example>
        public static void ShowAssiFunc(int assiFunc, FNBack callback)
        {
            // Each call builds its own parameter object, so nothing from an earlier request
            // carries over.
            FNParam param = new FNParam();
            // The id is sent as text: concatenating with an empty string turns 2003 into "2003".
            // Any int is accepted, and there is no check that it is one of the AssiFunc constants.
            param.put(KEY_ASSI_FUNCS, assiFunc + "");

            // The caller's callback is wrapped rather than passed directly, so the raw code can be
            // rewritten before the caller sees it.
            CYRARIX.invoke(API_4399AssiSupportFunc, param, new FNBack((code, msg, dataStr) =>
            {
                // Reassigning the lambda parameter changes only the value forwarded below. For
                // example, a platform code of -1 reaches the caller as 1, while 3 (CODE_LOADING)
                // passes through unchanged.
                code = SpecialApiUtil.GetRawSpecialCode(code);
                // A null callback is allowed: the request still goes out and the result is simply
                // dropped.
                if (callback != null)
                {
                    callback(code, msg, dataStr);
                }
            }));
        }

        /// <summary>
        /// Opens the account management page. Unlike ShowAssiFunc, it sends only the API name with
        /// no parameter object and goes through CYRARIXClient.invoke, but it maps the code the same
        /// way before the optional callback.
        /// </summary>
        public static void ShowAccountSetting(FNBack callback)
        {
            CYRARIXClient.invoke(API_4399SenselessAccountSetFunc, new FNBack((code, msg, dataStr) =>
            {
                code = SpecialApiUtil.GetRawSpecialCode(code);
                if (callback != null)
                {
                    callback(code, msg, dataStr);
                }
            }));
        }



        /// <summary>
        /// Queries bind status. The constants above give msgCode 5 for a bound account and 4 for an
        /// unbound one, and both reach the caller unchanged because GetRawSpecialCode rewrites only
        /// 1, -1 and -2.
        /// </summary>
        public static void GetBindInfo(FNBack callback)
        {
            CYRARIXClient.invoke(API_4399SenselessGetBindInfo, new FNBack((code, msg, dataStr) =>
            {
                code = SpecialApiUtil.GetRawSpecialCode(code);
                if (callback != null)
                {
                    callback(code, msg, dataStr);
                }
            }));
        }

        /// <summary>
        /// Same pattern as GetBindInfo: the API name only, no parameters, and the code is mapped
        /// before the optional callback runs.
        /// </summary>
        public static void IsSupportPay(FNBack callback)
        {
            CYRARIXClient.invoke(API_4399SenselessIsSupportPay, new FNBack((code, msg, dataStr) =>
            {
                code = SpecialApiUtil.GetRawSpecialCode(code);
                if (callback != null)
                {
                    callback(code, msg, dataStr);
                }
            }));
        }

        /// <summary>
        /// 辅助功能相关
        /// </summary>
        public static class AssiFunc
        {
            /// <summary>
            /// The ids are grouped by thousands: 1xxx share, 2xxx in-game display, 3xxx web pages,
            /// 4xxx the corner menu button and 5xxx the forum. Each value is what ShowAssiFunc
            /// sends under KEY_ASSI_FUNCS.
            /// </summary>
            public const int SHARE_GAME = 1001;             // 分享内容（分享游戏URL）
            public const int SHARE_IMG = 1002;              // 分享内容（分享本地图片）
            public const int NOTICE = 2001;                 // 游戏公告
            public const int SHOW_PIC = 2002;               // 展示Banner图
            public const int SHOW_OCS = 2003;               // 展示在线客服平台
            public const int WEB_USER = 3001;               // 跳转到3001用户中心平台
            public const int WEB_BBS = 3002;                // 跳转到3002社区论坛
            public const int WEB_CHARGE = 3003;             // 跳转到3003充值兑换平台
            public const int WEB_HOME = 3004;               // 跳转到3004游戏平台（首页）
            public const int WEB_ACTIVITY = 3005;           // 跳转到3005趣味活动平台
            public const int WEB_GIFT = 3006;               // 跳转到3006礼包领取平台
            public const int MENU_HIDE = 4001;              // 游戏左上角按钮隐藏与显示设置
            public const int SHOW_SOCIETY = 5001;           // 游戏论坛

            /// <summary>
            /// Maps an id to a label produced by FNPCDD.DD. Ids that are not listed, such as 0 or
            /// 9999, hit the default branch and keep the value assigned before the switch.
            /// </summary>
            public static string getNameById(int id)
            {
                string assiFunc = FNPCDD.DD("");
                switch (id)
                {
                    case AssiFunc.SHARE_GAME: // 分享内容（分享游戏URL）
                        assiFunc = FNPCDD.DD("");
                        break;
                    case AssiFunc.SHARE_IMG: // 分享内容（分享本地图片）
                        assiFunc = FNPCDD.DD("HyMLHID4HYi+HgVe");
                        break;
                    case AssiFunc.NOTICE: // 游戏公告
                        assiFunc = FNPCDD.DD("syx6HH+h");
                        break;
                    case AssiFunc.SHOW_PIC: // 展示Banner图
                        assiFunc = FNPCDD.DD("HYi+HgVe");
                        break;
                    case AssiFunc.SHOW_OCS: // 展示在线客服平台
                        assiFunc = FNPCDD.DD("");
                        break;
                    case AssiFunc.WEB_USER: // 跳转到3001用户中心平台
                        assiFunc = FNPCDD.DD("HIMDHIDsHIM2HU+c");
                        break;
                    case AssiFunc.WEB_BBS: // 跳转到3002社区论坛
                        assiFunc = FNPCDD.DD("");
                        break;
                    case AssiFunc.WEB_CHARGE: // 跳转到3003充值兑换平台
                        assiFunc = FNPCDD.DD("HytrHyxT");
                        break;
                    case AssiFunc.WEB_HOME: // 跳转到3004游戏平台（首页）
                        assiFunc = FNPCDD.DD("");
                        break;
                    case AssiFunc.WEB_ACTIVITY: // 跳转到3005趣味活动平台
                        assiFunc = FNPCDD.DD("H4WZHyDk");
                        break;
                    case AssiFunc.WEB_GIFT: // 跳转到3006礼包领取平台
                        assiFunc = FNPCDD.DD("HsWTHyNr");
                        break;
                    case AssiFunc.SHOW_SOCIETY: // 游戏论坛
                        assiFunc = FNPCDD.DD("HYNOH6wA");
                        break;
                    // MENU_HIDE comes after SHOW_SOCIETY here. Case order has no effect because
                    // every case value is distinct.
                    case AssiFunc.MENU_HIDE: // 游戏左上角按钮隐藏与显示设置
                        assiFunc = FNPCDD.DD("sYDAs0FB");
                        break;
                    default:
                        break;
                }
                return assiFunc;
            }
        }
    }
}
