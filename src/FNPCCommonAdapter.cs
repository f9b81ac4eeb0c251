/*
 * Registers the component implementations a platform adapter needs with CYRARIXClientPCImpl:
 * language and log only for the overseas variant, image and launcher always. Create is the only
 * way to build one, because the constructor is private.
 */
namespace CYRARIX
{
    /// <summary>
    /// 4399通用包工头适配器
    /// </summary>
    /// <remarks>
    /// 集合包工头配置的下层组件实现
    /// </remarks>
    public class FNPCCommonAdapter : FNPCAbsAdapter
    {
        /// <summary>
        /// 构造写死： 每个包工头的对应：Lang+Log+Img+Launcher
        /// </summary>
        private FNPCCommonAdapter(bool isHaiwai)
        {
            if (isHaiwai)
            {
                CYRARIXClientPCImpl.Add(HwLangImpl.Create());
                CYRARIXClientPCImpl.Add(HwLogImpl.Create());
            }
            CYRARIXClientPCImpl.Add(ImageImpl.Create());
            CYRARIXClientPCImpl.Add(LauncheImpl.Create());
        }

        public static FNPCCommonAdapter Create(bool isHaiwai)
        {
            FNPCCommonAdapter result= new FNPCCommonAdapter(isHaiwai);

            // init(null) runs only when ToString() equals a fixed string; init ignores its param,
            // so null is accepted.
            if( result.ToString()== FNPCDD.DD("1VJwYaOEJe0fYA"))
            {
                result.init(null);
            }

            return result;
        }

        /// <summary>
        /// [包工头]:初始化
        /// </summary>
        public void init(FNParam param)
        {
            FNPCLog.LogAlways(FNPCDD.DD("yw72Ut7iOeSlOLhi6aAsOn") + FNPCCommon.VERSION + FNPCDD.DD("IA") + FNPCCommon.BUILD);
        }

    }
}
