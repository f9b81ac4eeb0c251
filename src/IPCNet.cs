/*
 * Declares callbacks for text results, raw FNParam results, progress and retry notices, and an
 * interface for GET and POST requests whose parameters, callback and per-retry delays in
 * milliseconds are all optional.
 */
namespace CYRARIX
{
    /// <summary>
    /// 接收数据回调
    /// </summary>
    public delegate void FNPCNetBack(int code, string msg, string text);

    /// <summary>
    /// 接收原始数据回调
    /// </summary>
    public delegate void FNPCNetBackRaw(int code, string msg, FNParam data);

    /// <summary>
    /// 进度回调
    /// </summary>
    public delegate void FNPCNetProgress(int progress, int curSize, int totalSize);
    /// <summary>
    /// Reports the retry count so far against the total, with the failing response code and
    /// message.
    /// </summary>
    public delegate void FNPCNetRetry(int curRetryTimes, int totalRetryTimes, long errResponseCode, string errMsg);

    public interface IPCNet
    {
		void Get(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null);

		void Post(string url, FNParam param = null, FNPCNetBack back = null, int[] retryDelayMs = null);
	}
}
