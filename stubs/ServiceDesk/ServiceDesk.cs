// Stand-in for the service desk (issue tracker REST API, version 2) that FeedbackReporter's
// JSDRestAPIHelper posts to. An HTTP server on loopback that takes what the helper sends and keeps
// it in memory:
//   POST {base}issue/                      JSON {"fields": {...}}  -> 201 {"id","key","self"}, key "{project key}-{n}"
//   POST {base}issue/{key}/attachments     multipart/form-data, part "file" -> 200 [{"id","filename","size"}]
// Both need HTTP Basic credentials (any user and token) or get 401; attachments also need the
// header "X-Atlassian-Token: no-check" or get 403; an unknown issue gets 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceDesk
{
    public class ServiceDeskIssue
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public JObject Fields { get; set; }
        public List<ServiceDeskAttachment> Attachments { get; } = new List<ServiceDeskAttachment>();
    }

    public class ServiceDeskAttachment
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }

    public class ServiceDeskServer : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:8090/rest/api/2/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<ServiceDeskIssue> _issues = new List<ServiceDeskIssue>();
        private Thread _thread;

        /// <summary>
        /// The base the helper's URL setting names, ending with a slash.
        /// </summary>
        public string Url { get; }

        public ServiceDeskServer(string url = DefaultUrl)
        {
            var uri = new Uri(url);
            if (!uri.IsLoopback)
                throw new ArgumentException($"Service desk stand-in listens on loopback only, not on {url}");
            Url = url.EndsWith("/") ? url : url + "/";
            _listener.Prefixes.Add(Url);
        }

        /// <summary>
        /// A copy of the issues taken so far.
        /// </summary>
        public List<ServiceDeskIssue> Issues
        {
            get { lock (_issues) return _issues.ToList(); }
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "ServiceDesk" };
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
                    Console.Error.WriteLine("ServiceDesk: " + e.Message);
                    try
                    {
                        Reply(context.Response, HttpStatusCode.InternalServerError, new { errorMessages = new[] { e.Message } });
                    }
                    catch (Exception) { }
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            var basePath = new Uri(Url).AbsolutePath;
            Console.WriteLine($"ServiceDesk: {request.HttpMethod} {path}");

            var auth = request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic ") || !Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Contains(":"))
            {
                Reply(response, HttpStatusCode.Unauthorized, new { errorMessages = new[] { "Authentication required" } });
                return;
            }
            if (request.HttpMethod != "POST" || !path.StartsWith(basePath))
            {
                Reply(response, HttpStatusCode.NotFound, new { errorMessages = new[] { "Not found" } });
                return;
            }

            var parts = path.Substring(basePath.Length).Trim('/').Split('/');
            if (parts.Length == 1 && parts[0] == "issue")
            {
                CreateIssue(request, response);
            }
            else if (parts.Length == 3 && parts[0] == "issue" && parts[2] == "attachments")
            {
                AddAttachment(request, response, parts[1]);
            }
            else
            {
                Reply(response, HttpStatusCode.NotFound, new { errorMessages = new[] { "Not found" } });
            }
        }

        private void CreateIssue(HttpListenerRequest request, HttpListenerResponse response)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var fields = JObject.Parse(body)["fields"] as JObject;
            var projectKey = (string)fields?["project"]?["key"];
            // Only the project key and summary are checked; the real API also requires an issue
            // type and an existing project and answers 400 without them.
            if (string.IsNullOrEmpty(projectKey) || string.IsNullOrEmpty((string)fields["summary"]))
            {
                Reply(response, HttpStatusCode.BadRequest, new { errors = new { project = "project and summary are required" } });
                return;
            }
            ServiceDeskIssue issue;
            lock (_issues)
            {
                // The number in the key counts the issues of all projects together, while the real
                // service numbers each project's issues on their own.
                issue = new ServiceDeskIssue { Id = (10000 + _issues.Count).ToString(), Key = $"{projectKey}-{_issues.Count + 1}", Fields = fields };
                _issues.Add(issue);
            }
            Console.WriteLine($"ServiceDesk: issue {issue.Key} created, {fields["issuetype"]?["name"]}: {fields["summary"]}");
            Reply(response, HttpStatusCode.Created, new { id = issue.Id, key = issue.Key, self = Url + "issue/" + issue.Id });
        }

        private void AddAttachment(HttpListenerRequest request, HttpListenerResponse response, string issueKey)
        {
            if (request.Headers["X-Atlassian-Token"] != "no-check")
            {
                Reply(response, HttpStatusCode.Forbidden, new { errorMessages = new[] { "XSRF check failed" } });
                return;
            }
            ServiceDeskIssue issue;
            lock (_issues)
                issue = _issues.FirstOrDefault(i => i.Key == issueKey || i.Id == issueKey);
            if (issue == null)
            {
                Reply(response, HttpStatusCode.NotFound, new { errorMessages = new[] { $"Issue {issueKey} does not exist" } });
                return;
            }

            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            var files = ReadFileParts(request.ContentType, body);
            if (files.Count == 0)
            {
                Reply(response, HttpStatusCode.BadRequest, new { errorMessages = new[] { "No part named 'file'" } });
                return;
            }
            lock (_issues)
                issue.Attachments.AddRange(files);
            foreach (var file in files)
                Console.WriteLine($"ServiceDesk: {file.FileName} ({file.Data.Length} bytes) attached to {issue.Key}");
            // Each attachment entry carries only id, filename and size; the real answer also gives
            // fields such as self, mimeType and content.
            Reply(response, HttpStatusCode.OK, files.Select((f, i) => new { id = $"{issue.Id}{issue.Attachments.Count - files.Count + i}", filename = f.FileName, size = f.Data.Length }));
        }

        /// <summary>
        /// The parts named "file" of a multipart/form-data body, with the file name each gives.
        /// </summary>
        private static List<ServiceDeskAttachment> ReadFileParts(string contentType, byte[] body)
        {
            var result = new List<ServiceDeskAttachment>();
            var boundaryParameter = contentType?.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("boundary="));
            if (boundaryParameter == null)
                return result;
            var delimiter = Encoding.ASCII.GetBytes("--" + boundaryParameter.Substring("boundary=".Length).Trim('"'));
            var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            var start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                var partStart = start + delimiter.Length + 2;
                var next = IndexOf(body, delimiter, partStart);
                if (next < 0)
                    break;
                var headersEnd = IndexOf(body, headerEnd, partStart);
                if (headersEnd > 0 && headersEnd < next)
                {
                    var headers = Encoding.UTF8.GetString(body, partStart, headersEnd - partStart);
                    var disposition = headers.Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .FirstOrDefault(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase));
                    if (disposition != null && GetParameter(disposition, "name") == "file")
                    {
                        var dataStart = headersEnd + headerEnd.Length;
                        var data = new byte[next - 2 - dataStart];
                        Array.Copy(body, dataStart, data, 0, data.Length);
                        result.Add(new ServiceDeskAttachment { FileName = GetParameter(disposition, "filename"), Data = data });
                    }
                }
                start = next;
            }
            return result;
        }

        private static string GetParameter(string header, string name)
        {
            var parameter = header.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith(name + "="));
            return parameter?.Substring(name.Length + 1).Trim('"');
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        private static void Reply(HttpListenerResponse response, HttpStatusCode status, object answer)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            response.StatusCode = (int)status;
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
