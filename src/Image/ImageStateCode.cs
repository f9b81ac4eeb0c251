using UnityEngine.Scripting;

namespace CYRARIX.Image
{
    /// <summary>
    /// 图片监测的状态.
    /// </summary>
    [Preserve]
    public class ImageStateCode
    {

        /// <summary>
        /// 自动检测结果通过
        /// </summary>
        public const int CHECK_PASS = 1;

        /// <summary>
        /// 手动检测中
        /// </summary>
        public const int NOT_CHECK = 0;

        /// <summary>
        /// 检测不通过
        /// </summary>
        public const int CHECK_NOT_PASS = -1;

        /// <summary>
        /// 参数错误
        /// </summary>
        public const int PARAM_ERROR = -2;

        /// <summary>
        /// 请求超时
        /// </summary>
        public const int TIMEOUT = -3;
    }
}
