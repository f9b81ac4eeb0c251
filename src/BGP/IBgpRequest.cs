/*
 * Declares one request whose code, message and BgpResponse return through a callback.
 */
using System;

namespace CYRARIX.BGP
{
    public interface IBgpRequest
    {
        void DoRequest(string curUrl, string type, BgpParam param, Action<int, string, BgpResponse> bgpBack);
    }
}
