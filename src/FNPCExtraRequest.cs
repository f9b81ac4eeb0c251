/*
 * Declares a request callback that receives a code, a message, FNParam data and a further
 * RequestBack.
 */
namespace CYRARIX
{
	public delegate void RequestBack(int code, string msg, FNParam data, RequestBack requestBack);
}
