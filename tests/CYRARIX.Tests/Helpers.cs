/*
 * Shared test harness. Sdk resets the SDK's static state by reflection and turns its
 * callback-style calls into blocking results. Listener is a small loopback HTTP or HTTPS server
 * that records the query and form values of each request, and Request and Answer hold what was
 * seen. Reset clears process-wide statics, so the assembly attribute turns off parallel test runs.
 * A test usually calls Sdk.Init, which resets first, and points SDK URLs at a Listener's Url. It
 * then calls APIs and uses WaitFor to find the requests it expects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using CYRARIX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYRARIX.Tests
{
    /// <summary>
    /// One SDK callback's code, msg and data. Data reads the data string through FNParam's
    /// conversion from string.
    /// </summary>
    public class Answer
    {
        public int code;
        public string msg;
        public string data;
        public FNParam Data => data;
    }

    /// <summary>Drives the SDK as a game does, with its static state set back between tests.</summary>
    public static class Sdk
    {
        /// <summary>
        /// The persistent data path set by the last Reset. Passing it back to Reset or Init keeps
        /// stored data, as a game restart would.
        /// </summary>
        public static string DataDir;

        // dataDir: the persistent data path to keep, as across a restart of the game
        public static void Reset(string dataDir = null)
        {
            ((List<FNPCAbsAdapter>)Field(typeof(CYRARIXClientPCImpl), "_adapters")).Clear();
            ((ConcurrentDictionary<string, string>)Field(typeof(FNGlobalData), "_data")).Clear();
            // After the adapter list and global data are cleared, a fresh FNSampleNet replaces the
            // network layer, so no queued or cached network state carries over between tests.
            typeof(FNPCNetWrapper).GetField("net", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new FNSampleNet());
            // A new GUID-named directory per reset, unless one is given, keeps each test's stored
            // data apart.
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "cyrarix-test-" + Guid.NewGuid().ToString("N"));
            UnityEngine.Application.SetPersistentDataPath(DataDir);
        }

        /// <summary>
        /// GetField gives null for a name that no longer exists, so a renamed field makes the
        /// following GetValue throw and the test fail at once.
        /// </summary>
        private static object Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Resets first, keeping dataDir if one is given, then blocks up to 10 seconds for the init
        /// callback. TrySetResult makes any second callback harmless.
        /// </summary>
        public static Answer Init(FNParam param, string dataDir = null)
        {
            Reset(dataDir);
            var done = new TaskCompletionSource<Answer>();
            FNSDKPC.init(param, (code, msg, data) => done.TrySetResult(new Answer { code = code, msg = msg, data = data }));
            Assert.True(done.Task.Wait(10000), "init answered");
            return done.Task.Result;
        }

        /// <summary>
        /// Sets _adapter_ first, then reads the arguments as key/value pairs. A trailing odd
        /// argument is dropped, so ("a", "1", "b") gives only a=1.
        /// </summary>
        public static FNParam PlatformParam(params string[] kv)
        {
            var param = new FNParam();
            param["_adapter_"] = "FNPC4399PlatformBaseHaiwai";
            for (int i = 0; i + 1 < kv.Length; i += 2)
            {
                param[kv[i]] = kv[i + 1];
            }
            return param;
        }

        /// <summary>
        /// Blocking form of CallAsync. The assert names the API if no answer comes within
        /// timeoutMs.
        /// </summary>
        public static Answer Call(string api, FNParam param = null, int timeoutMs = 10000)
        {
            Task<Answer> task = CallAsync(api, param);
            Assert.True(task.Wait(timeoutMs), api + " answered");
            return task.Result;
        }

        /// <summary>
        /// A null param is sent as an empty FNParam. Only the first callback sets the task's
        /// result.
        /// </summary>
        public static Task<Answer> CallAsync(string api, FNParam param = null)
        {
            var done = new TaskCompletionSource<Answer>();
            CYRARIX.invoke(api, param ?? new FNParam(), (code, msg, data) => done.TrySetResult(new Answer { code = code, msg = msg, data = data }));
            return done.Task;
        }

        /// <summary>
        /// Polls every 20 ms until poll gives a non-null value, or returns null when the time runs
        /// out. Callers therefore assert NotNull on the result, and T must be a class because null
        /// means "not yet".
        /// </summary>
        public static T Wait<T>(Func<T> poll, int timeoutMs = 10000) where T : class
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                T value = poll();
                if (value != null) return value;
                Thread.Sleep(20);
            }
            return null;
        }

        /// <summary>Collects the SDK's log lines (the engine's Debug.Log goes through Trace).</summary>
        public sealed class Log : System.Diagnostics.TraceListener
        {
            /// <summary>
            /// Every Write or WriteLine call adds one entry, so a message written in pieces is
            /// split across entries.
            /// </summary>
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            /// <summary>
            /// Registers with Trace when built and unregisters on Dispose. A using block therefore
            /// captures only the lines logged inside it.
            /// </summary>
            public Log() { System.Diagnostics.Trace.Listeners.Add(this); }
            public override void Write(string message) => Lines.Enqueue(message);
            public override void WriteLine(string message) => Lines.Enqueue(message);
            protected override void Dispose(bool disposing) { System.Diagnostics.Trace.Listeners.Remove(this); base.Dispose(disposing); }
        }
    }

    /// <summary>
    /// One received HTTP request. Values merges query-string and body form fields, and the body's
    /// value wins on a repeated name. The indexer gives null for a missing key, which differs from
    /// a key present with an empty value.
    /// </summary>
    public class Request
    {
        public string Method;
        public string Path;
        public string Host;
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public string this[string key] => Values.TryGetValue(key, out string v) ? v : null;
    }

    /// <summary>An HTTP (or, with a certificate, HTTPS) server on a loopback address, for the servers the SDK calls.</summary>
    public sealed class Listener : IDisposable
    {
        private readonly TcpListener _tcp;
        private readonly X509Certificate2 _cert;
        public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
        /// <summary>
        /// Answers every request with status 200 and a code-200 JSON body until a test replaces it.
        /// The handler is read per request, so a swap applies from the next request on.
        /// </summary>
        public Func<Request, (int, string)> Handler = r => (200, "{\"code\":200}");

        /// <summary>
        /// Port 0 lets the OS choose a free port, which is read back into Url. The accept loop runs
        /// on a background thread so it cannot keep the test process alive.
        /// </summary>
        public Listener(string ip = "127.0.0.1", int port = 0, X509Certificate2 cert = null)
        {
            _cert = cert;
            _tcp = new TcpListener(IPAddress.Parse(ip), port);
            _tcp.Start();
            Url = (cert == null ? "http://" : "https://") + ip + ":" + ((IPEndPoint)_tcp.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>
        /// Also searches requests recorded before the call, so a request that already arrived
        /// matches at once.
        /// </summary>
        public Request WaitFor(Func<Request, bool> match, int timeoutMs = 10000)
        {
            return Sdk.Wait(() => Requests.FirstOrDefault(match), timeoutMs);
        }

        /// <summary>
        /// The loop ends when AcceptTcpClient throws, as it does after Dispose stops the listener.
        /// Each connection is served on its own task, so slow clients do not block others.
        /// </summary>
        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _tcp.AcceptTcpClient(); }
                catch (Exception) { return; }
                Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Reads the head byte by byte up to the blank line, then parses the request line and
        /// headers, with names lower-cased. It reads Content-Length bytes of body, records the
        /// request and writes one response before the connection closes. Any exception, such as a
        /// failed TLS handshake or a request line without a path, drops the connection without a
        /// response. If it happens before Enqueue, the request is not recorded either.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (_cert != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(_cert);
                        stream = ssl;
                    }
                    var head = new StringBuilder();
                    // Each byte becomes one char, so header text is read as Latin-1. A stream that
                    // ends before the blank line returns with nothing recorded.
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0) return;
                        head.Append((char)b);
                    }
                    string[] lines = head.ToString().Split("\r\n");
                    string[] first = lines[0].Split(' ');
                    var request = new Request { Method = first[0], Path = first[1] };
                    int length = 0;
                    foreach (string line in lines.Skip(1))
                    {
                        int colon = line.IndexOf(':');
                        if (colon <= 0) continue;
                        string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                        string value = line.Substring(colon + 1).Trim();
                        // Without a Content-Length header, length stays 0 and no body is read.
                        if (name == "content-length") length = int.Parse(value);
                        if (name == "host") request.Host = value;
                        request.Headers[name] = value;
                    }
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        // A body shorter than announced ends the loop early. The rest of the
                        // buffer stays zero bytes and decodes as NUL characters.
                        if (n <= 0) break;
                        read += n;
                    }
                    int q = request.Path.IndexOf('?');
                    // Query values go in first and body values second, so the body overwrites a
                    // key present in both.
                    AddValues(request, q < 0 ? "" : request.Path.Substring(q + 1));
                    AddValues(request, Encoding.UTF8.GetString(body));
                    Requests.Enqueue(request);
                    (int status, string text) = Handler(request);
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    // The reason phrase is the HttpStatusCode name, so 503 gives
                    // "ServiceUnavailable". Connection: close matches the socket being closed
                    // after this one response.
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + ((HttpStatusCode)status) + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                        + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(header);
                    stream.Write(bytes);
                    stream.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        private static void AddValues(Request request, string query)
        {
            // A segment with no '=' has a null key and is stored under the empty key. Repeated
            // names come back from the collection joined with commas.
            var values = HttpUtility.ParseQueryString(query);
            foreach (string key in values.AllKeys)
            {
                request.Values[key ?? ""] = values[key];
            }
        }

        /// <summary>
        /// Stopping the listener ends the accept loop; connections already being served finish on
        /// their own tasks.
        /// </summary>
        public void Dispose()
        {
            _tcp.Stop();
        }
    }
}
