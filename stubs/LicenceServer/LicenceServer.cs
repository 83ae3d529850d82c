// Stand-in for the licence server that LicensingEngine.LicenseOperationsHandlerInternet calls
// (api/license-av-check, api/license-check, api/license-av-start, api/license-av-stop).
// An HTTP server on loopback that refuses every request with the error answer the engine parses
// (LicenseResponseContainerError: {"status":"error","code":...}). It knows no key and never answers
// with success.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenceServer
{
    public class LicenceServer : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:8085/";

        private const string LICENSE_TOKEN = "License-Token";

        // Codes of LicensingEngine.ErrorCode.
        private const int CODE_EMPTY = 30;
        private const int CODE_NOT_FOUND = 31;

        private static readonly string[] Paths =
        {
            "/api/license-av-check", "/api/license-check", "/api/license-av-start", "/api/license-av-stop"
        };

        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public string Url { get; }

        public int RequestCount { get; private set; }

        public LicenceServer(string url = DefaultUrl)
        {
            var uri = new Uri(url);
            if (!uri.IsLoopback)
                throw new ArgumentException($"Licence server stand-in listens on loopback only, not on {url}");
            Url = url.EndsWith("/") ? url : url + "/";
            _listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "LicenceServer" };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("LicenceServer: " + e.Message);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            RequestCount++;
            Console.WriteLine($"LicenceServer: {request.HttpMethod} {request.Url.AbsolutePath}");
            if (request.HttpMethod != "POST" || Array.IndexOf(Paths, request.Url.AbsolutePath) < 0)
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                response.Close();
                return;
            }

            // Any non-empty License-Token header gets code 31 (not found) whatever its value,
            // because no key is ever looked up; a missing or empty header gets code 30.
            var code = string.IsNullOrEmpty(request.Headers[LICENSE_TOKEN]) ? CODE_EMPTY : CODE_NOT_FOUND;
            var body = Encoding.UTF8.GetBytes($"{{\"status\":\"error\",\"code\":{code}}}");
            response.StatusCode = (int)HttpStatusCode.OK;
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }
    }
}
