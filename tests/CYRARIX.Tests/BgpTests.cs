/*
 * xUnit tests that check the SDK's BGP failover against local HTTP listeners, each role on its own
 * loopback address. Each test runs Sdk.Init with a config from BgpInit and sends requests through
 * FNPCNetWrapper.Get. The requests each listener records then show which hosts were tried, and in
 * which cases the reserve host is kept, the router is asked, or the request ends. One further test
 * calls BGP.RequestDefault directly, to check how headers, extra params and long values are sent
 * and read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CYRARIX;
using Xunit;

namespace CYRARIX.Tests
{
    /// <summary>The failover of BGP requests, with each host a listener on its own loopback address.</summary>
    public class BgpTests
    {
        /// <summary>
        /// Any 127.x.x.x address reaches this machine, so each role can have port 80 to itself.
        /// </summary>
        private const string Main = "127.0.0.2", Bgp = "127.0.0.3", Router = "127.0.0.4", Reserve = "127.0.0.5", Log = "127.0.0.6";

        /// <summary>
        /// Turns BGP on and points the log and the global router at local listeners. The host list
        /// is a JSON array holding one entry, built as an FNParam.
        /// </summary>
        private static FNParam BgpInit(string mainHost)
        {
            var info = new FNParam();
            info[FNPCDD.DD("UtrvUKQpbuA")] = mainHost;
            info[FNPCDD.DD("yVqzWL7oqn")] = Bgp;
            info[FNPCDD.DD("bV7fqLJNWL7oqn")] = "http://" + Router + "/router";
            return Sdk.PlatformParam(FNInnerKey.KEY_bgpEnable, "true", FNInnerKey.KEY_bgpLogUrl, "http://" + Log + "/log",
                FNInnerKey.KEY_bgpGlobalRouterUrl, "http://" + Router + "/global", FNInnerKey.KEY_ydUrl, "http://127.0.0.1:9/yd",
                FNInnerKey.KEY_bgpHostInfos, "[" + info.toJson() + "]");
        }

        /// <summary>
        /// Blocks for up to 30 s waiting for the callback; TrySetResult ignores any later callback.
        /// </summary>
        private static (int code, string text) Get(string url)
        {
            var done = new TaskCompletionSource<(int, string)>();
            FNPCNetWrapper.Get(url, null, (code, msg, text) => done.TrySetResult((code, text)));
            Assert.True(done.Task.Wait(30000), "request answered");
            return done.Task.Result;
        }

        // a certificate for the reserve host, trusted by this machine while the test runs
        private static X509Certificate2 TrustedCertificate(out X509Certificate2 root)
        {
            // A self-signed certificate with an IP subject alternative name for Reserve, so HTTPS
            // to that address passes validation. It is valid from one day before now to one day
            // after.
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + Reserve, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddIpAddress(IPAddress.Parse(Reserve));
                request.CertificateExtensions.Add(san.Build());
                X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                // Only the public part goes into the root store. The listener gets the certificate
                // reloaded from PFX so that its private key can be used.
                root = X509CertificateLoader.LoadCertificate(cert.RawData);
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(root);
                }
                return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
            }
        }

        private static void Untrust(X509Certificate2 root)
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(root);
            }
        }

        [Fact]
        public void FailsOverToTheReserveHostAndKeepsIt()
        {
            // Trusted before the try block, so the finally block can always remove it again.
            X509Certificate2 cert = TrustedCertificate(out X509Certificate2 root);
            var reply = new FNParam();
            reply[FNPCDD.DD("YLPmYeJNyajvUwg")] = "1";
            var hosts = new Dictionary<string, object> { { FNPCDD.DD("ULhoqn"), new[] { Reserve } } };
            try
            {
                // Main fails with 500 and BGP with 502. The router names Reserve in its host list;
                // Reserve answers the check on 443 with the reply param, and serves content on 80.
                using (var main = new Listener(Main, 80) { Handler = r => (500, "down") })
                using (var bgp = new Listener(Bgp, 80) { Handler = r => (502, "down") })
                using (var router = new Listener(Router, 80) { Handler = r => (200, JsonSerializer.Serialize(hosts)) })
                using (var check = new Listener(Reserve, 443, cert) { Handler = r => (200, reply.toJson()) })
                using (var reserve = new Listener(Reserve, 80) { Handler = r => (200, "from reserve") })
                using (var log = new Listener(Log, 80))
                {
                    Sdk.Init(BgpInit(Main));

                    // The request aimed at Main gets the reserve's body with code 1.
                    Assert.Equal((1, "from reserve"), Get("http://" + Main + "/api/data?x=1"));
                    Assert.NotEmpty(main.Requests);
                    Assert.NotEmpty(bgp.Requests);
                    // The router is asked exactly once, with Main as the value under its key.
                    Assert.Equal(Main, Assert.Single(router.Requests)[FNPCDD.DD("6n")]);
                    Assert.Single(check.Requests);
                    Assert.Equal("/api/data?x=1", Assert.Single(reserve.Requests).Path);
                    // Waits for a log post carrying the code 1130.
                    Assert.NotNull(log.WaitFor(r => r[FNPCDD.DD("yw7KYA")] == "1130"));

                    // A second request goes straight to the kept reserve: Main's count stays the
                    // same and Reserve now has two requests.
                    int mainCount = main.Requests.Count;
                    Assert.Equal((1, "from reserve"), Get("http://" + Main + "/api/data"));
                    Assert.Equal(mainCount, main.Requests.Count);
                    Assert.Equal(2, reserve.Requests.Count);

                    // After 2.2 s the kept host is expected to have expired, so Main is tried
                    // again.
                    Thread.Sleep(2200);
                    Get("http://" + Main + "/api/data");
                    Assert.True(main.Requests.Count > mainCount, "the kept host has run out");
                }
            }
            finally
            {
                Untrust(root);
            }
        }

        [Fact]
        public void RouterFailuresAreLoggedAndEndTheRequest()
        {
            using (var main = new Listener(Main, 80) { Handler = r => (500, "down") })
            using (var router = new Listener(Router, 80) { Handler = r => (500, "router down") })
            using (var log = new Listener(Log, 80))
            {
                // The main host is configured with an https scheme while the request uses http to
                // the same address; only the router listener is up.
                Sdk.Init(BgpInit("https://127.0.0.7"));
                (int code, string text) = Get("http://127.0.0.7/api/data");
                // Any code other than 1 means the request ended without success.
                Assert.NotEqual(1, code);
                Assert.NotNull(log.WaitFor(r => r[FNPCDD.DD("yw7KYA")] == BGP.BgpClientProxy.Err_routerList_res.ToString()));
                // the main host given with its scheme still finds its entry's router, not the global one
                Assert.All(router.Requests, r => Assert.StartsWith("/router", r.Path));
            }
        }

        [Fact]
        public void DefaultRequestsSendHeadersAndParamsAndReadLongValues()
        {
            // The reply holds 5000000000, which is beyond int's 2147483647, so GetLong has to read
            // it as a long.
            using (var server = new Listener { Handler = r => (200, "{\"invalidTime\":5000000000}") })
            {
                var param = new BGP.BgpParam().SetUrl(server.Url + "/check").SetHeader("X-Trace", "t1").SetExtParam("uid", "u1");
                var done = new TaskCompletionSource<BGP.BgpResponse>();
                new BGP.RequestDefault().DoRequest(param.GetUrl(), BGP.BgpCode.TYPE_RESERVE_SPEED, param, (code, msg, response) => done.TrySetResult(response));
                Assert.True(done.Task.Wait(10000), "request answered");
                Request request = Assert.Single(server.Requests);
                // Headers are looked up in lowercase, and the header must not also appear among
                // the request's params.
                Assert.Equal("t1", request.Headers["x-trace"]);
                Assert.Equal("u1", request["uid"]);
                Assert.Null(request["X-Trace"]);
                Assert.Equal(5000000000L, new BGP.BgpJsonImpl<string>(done.Task.Result.data).GetLong("invalidTime"));
            }
        }

        [Fact]
        public void NotFoundOnTheMainHostCancelsWithoutFailover()
        {
            // The 404 comes from a main host on an address of its own.
            using (var main = new Listener("127.0.0.8", 80) { Handler = r => (404, "no such page") })
            using (var bgp = new Listener(Bgp, 80))
            {
                Sdk.Init(BgpInit("127.0.0.8"));
                // A 404 ends with CANCEL, and the BGP host is never asked.
                Assert.Equal(BGP.BgpCode.CANCEL, Get("http://127.0.0.8/missing").code);
                Assert.NotEmpty(main.Requests);
                Assert.Empty(bgp.Requests);
            }
        }
    }
}
