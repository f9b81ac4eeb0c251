/*
 * Defines the share payloads exchanged with the platform as FNParam subclasses, plus constants for
 * share callback states and share types. ShareData carries results such as links and QR code data,
 * while ShareItem describes what to share. Both convert implicitly to and from JSON strings
 * through FNParam's fromJson and toJson. ShareFactory builds ShareItem instances for the four
 * ShareType values, setting only the fields each type uses and leaving the rest unset.
 */
using System;
using UnityEngine.Scripting;

namespace CYRARIX.Share
{
    /// <summary>
    /// 分享的数据
    /// </summary>
    [Preserve]
    public class ShareData : FNParam
    {
        /// <summary>
        /// string 超链接
        /// </summary>
        [Preserve]
		public string url { set; get; }

        /// <summary>
        /// 二维码数据
        /// </summary>
        [Preserve]
		public string qrdata { set; get; }

        /// <summary>
        /// 二维码图片的base64编码格式
        /// </summary>
        [Preserve]
        public string qrcode { set; get; }

        /// <summary>
        /// 二维码图片的完整url路径
        /// </summary>
        [Preserve]
        public string fullurl { set; get; }

        /// <summary>
        /// 二维码图片路径
        /// </summary>
        [Preserve]
        public string iconurl { set; get; }

        /// <summary>
        /// 分享内容标题
        /// </summary>
        [Preserve]
        public string title { set; get; }

        /// <summary>
        /// 分享内容描述
        /// </summary>
        [Preserve]
        public string desc { set; get; }

        /// <summary>
        /// The parameterless constructor is also used by the string conversion below, which creates
        /// an empty instance and then fills it from JSON.
        /// </summary>
        [Preserve]
        public ShareData() : base()
		{
		}

        /// <summary>
        /// Builds an instance straight from a JSON string through the FNParam base constructor, as
        /// an alternative to the implicit conversion.
        /// </summary>
        [Preserve]
        public ShareData(String jsonStr)
            : base(jsonStr)
        {
        }

        /// <summary>
        /// Lets a JSON string be assigned wherever ShareData is expected, e.g. ShareData d =
        /// jsonStr. How a null or malformed string is handled is left to FNParam.fromJson.
        /// </summary>
        [Preserve]
        public static implicit operator ShareData(String source)
        {
            ShareData ret = new ShareData();
            ret.fromJson(source);
            return ret;
        }
        [Preserve]
        public static implicit operator String(ShareData source)
        {
            // A null ShareData converts to a null string instead of throwing, so a result can be
            // passed along without a check.
            return source == null ? null : source.toJson();
        }
    }

    /// <summary>
    /// 分享状态回调类型。
    /// </summary>
    [Preserve]
    public class ShareStateCode
    {
        /// <summary>
        /// 分享成功回调
        /// </summary>
        public const int SHARE_SUCC = 1;
        /// <summary>
        /// 分享失败回调
        /// </summary>
        public const int SHARE_FAIL = -1;
        /// <summary>
        /// 分享取消回调
        /// </summary>
        public const int SHARE_CANCEL = -2;
        /// <summary>
        /// 分享弹出窗口显示处理，在弹出窗口显示时候产生回调
        /// </summary>
        public const int SHARE_DIALOG_ON_SHOW_SUCC = 2;
        /// <summary>
        /// 分享窗口内容初始化失败回调
        /// </summary>
        public const int SHARE_DIALOG_ON_SHOW_FAIL = 3;
        /// <summary>
        /// 分享弹出窗口点击取消分享回调
        /// </summary>
        public const int SHARE_DIALOG_ON_CANCEL_SHARE = 4;
        /// <summary>
        /// 用户点击分享的平台名称
        /// </summary>
        public const int SHARE_DIALOG_ON_CLICK_SHARE_TO = 5;
    }

    /// <summary>
    /// 分享的类型
    /// </summary>
    [Preserve]
    public class ShareType
    {
        /// <summary>
        /// 图片
        /// </summary>
        public const String image = "image";
        /// <summary>
        /// These are the values ShareFactory writes into ShareItem.shareType. image_with_text is
        /// sent as camel-case "imageWithText", so compare against the constant and not the member
        /// name.
        /// </summary>
        public const String image_with_text = "imageWithText";
        public const String link = "link";
        public const String text = "text";
    }

    /// <summary>
    /// 分享的内容。
    /// </summary>
    [Preserve]
    public class ShareItem : FNParam
    {

        /// <summary>
        /// 分享类型
        /// </summary>
        [Preserve]
        public string shareType { set; get; }

        /// <summary>
        /// 分享标题
        /// </summary>
        [Preserve]
        public string title { set; get; }

        /// <summary>
        /// 分享内容
        /// </summary>
        [Preserve]
        public string desc { set; get; }

        /// <summary>
        /// 分享跳转超链接
        /// </summary>
        [Preserve]
        public string link { set; get; }

        /// <summary>
        /// 分享的图片地址
        /// </summary>
        [Preserve]
        public string imagePath { set; get; }

        /// <summary>
        /// 分享的图片的网络地址
        /// </summary>
        [Preserve]
        public string imageUrl { set; get; }

        /// <summary>
        /// 缩略图片的地址
        /// </summary>
        [Preserve]
        public string thumbPath { set; get; }

        /// <summary>
        /// 用户分享游戏传递的用户id
        /// </summary>
        [Preserve]
        public string uid { set; get; }

        /// <summary>
        /// 用户分享游戏传递的用户角色id
        /// </summary>
        [Preserve]
        public string roleId { set; get; }

        /// <summary>
        /// 用户分享游戏传递的用户角色名称
        /// </summary>
        [Preserve]
        public string roleName { set; get; }

        /// <summary>
        /// 用户分享游戏传递的用户服务器id
        /// </summary>
        [Preserve]
        public string serverId { set; get; }


        /// <summary>
        /// Follows the same construction and conversion pattern as ShareData. The uid, role and
        /// server fields are never filled by ShareFactory, so the caller must set them.
        /// </summary>
        [Preserve]
        public ShareItem() : base()
        {
        }

        [Preserve]
        public ShareItem(String jsonStr)
            : base(jsonStr)
        {
        }

        [Preserve]
        public static implicit operator ShareItem(String source)
        {
            // The instance is created empty first, so any field missing from the JSON keeps its
            // default.
            ShareItem ret = new ShareItem();
            ret.fromJson(source);
            return ret;
        }
        [Preserve]
        public static implicit operator String(ShareItem source)
        {
            return source == null ? null : source.toJson();
        }
    }

    /// <summary>
    /// 分享的内容工厂.
    /// </summary>
    [Preserve]
    public class ShareFactory
    {
        /// <summary>
        /// 创建一个文字分享内容描述对象
        /// </summary>
        /// <param name="text">分享内容的文本描述</param>
        public static ShareItem createText(string text)
        {
            // A text share sets only shareType and desc; title, link and all image fields stay
            // unset.
            ShareItem des = new ShareItem();
            des.shareType = ShareType.text;
            des.desc = text;
            return des;
        }
        /// <summary>
        /// 创建一个超链接分享内容描述对象
        /// </summary>
        /// <param name="title">分享超链接的标题</param>
        /// <param name="desc">分享超链接的内容</param>
        /// <param name="link">分享超链接的跳转地址</param>
        /// <param name="thumbPath">分享超链接缩览图地址</param>
        public static ShareItem createLink(string title, string desc, string link, string thumbPath)
        {
            // All four arguments are stored as given, with no null or empty check, so a link share
            // can be built without a thumbnail.
            ShareItem des = new ShareItem();
            des.shareType = ShareType.link;
            des.title = title;
            des.desc = desc;
            des.link = link;
            des.thumbPath = thumbPath;
            return des;
        }
        /// <summary>
        /// 创建一个图片分享
        /// </summary>
        /// <param name="imagePath">分享图片的本地地址</param>
        public static ShareItem createImage(string imagePath)
        {
            // Only the local path is set and imageUrl stays unset, so a share built here depends
            // on a file on the device.
            ShareItem des = new ShareItem();
            des.shareType = ShareType.image;
            des.imagePath = imagePath;
            return des;
        }
        /// <summary>
        /// 创建一个图文描述分享
        /// </summary>
        /// <param name="imagePath">分享图片的本地地址</param>
        /// <param name="text">分享文本内容</param>
        public static ShareItem createImageWithText(string imagePath, string text)
        {
            // The text goes into desc, not title, just as in createText, alongside the local image
            // path.
            ShareItem des = new ShareItem();
            des.shareType = ShareType.image_with_text;
            des.imagePath = imagePath;
            des.desc = text;
            return des;
        }
    }
}
