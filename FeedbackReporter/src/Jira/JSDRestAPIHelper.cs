/*
 * Talks to the issue tracker's REST API: AddRequest creates an issue with RestSharp and returns
 * its key, and AttachFile uploads one file to an issue with HttpClient as multipart form data.
 * Both authenticate with HTTP Basic from UserName and UserToken and refuse to run when either is
 * empty. URL is the API base and must end with a slash, since request paths are appended to it.
 * The small classes at the end model JSON payloads; Issue receives the creation response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using RestSharp;
using Newtonsoft.Json;

namespace FeedbackReporter.Jira
{
    public class JSDRestAPIHelper
    {
        public string URL { get; set; } = "https://jira.example/rest/api/2/";
        public string JIRAProjectKey { get; set; } = "MND";
        public string UserName { get; set; }
        public string UserToken { get; set; }


        /// <summary>
        /// Maps a report type to an issue type name, case-insensitively: "feedback" gives
        /// "Support"; null, blank, "crash" or any other value gives "Bug".
        /// </summary>
        private string GetIssueType(string inputType)
        {
            switch(string.IsNullOrWhiteSpace(inputType)?"crash":inputType.ToLower())
            {
                case "feedback":
                    return "Support";
                case "crash":
                default:
                    return "Bug";
            }
        }
        /* For FeedBack - post to Customer Support
         * /rest/api/2/issue
         Type: FeedBack
         Description: Copy And Paste FeedBack Text
         Reporter: User Name
         User's Email Field ID:customfield_10167
         */

        public async Task<string> AddRequest(FeedbackContent content)
        {
            // Returns the new issue key only when the server answers 201 Created with a body that
            // parses; any other answer is written to the trace and null is returned, which
            // SendContent turns into an exception.
            CheckCredentialsNonEmpty();
            RestResponse<Issue> response;
            using (RestClient client = new RestClient(new RestClientOptions(URL)
                   { Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(UserName, UserToken) }))
            {
                string adfDescriptionString = FeedbackContentFormatter.GetWikiContent(content);

                // The description comes from FeedbackContentFormatter.GetWikiContent, with null
                // sent as an empty string; the reporter is sent by name and the email goes into
                // the custom field key exactly as written.
                var body = new Dictionary<string, object>
                {
                    {
                      "fields", new Dictionary<string, object>
                                {
                               { "summary", "Customer's feedback" },
                               { "issuetype", new {name = GetIssueType(content.ReportType) }},
                               { "project", new {key = JIRAProjectKey }},
                               { "description", adfDescriptionString ?? ""},
                               { "reporter", new {name = content.Reporter }},
                               { "customfield_10167", content.ReporterEmail}
                               }
                    }
                };
                string bodyString = JsonConvert.SerializeObject(body);

                // The path is relative to URL, so with a base ending in /rest/api/2/ the post goes
                // to .../rest/api/2/issue/.
                var feedbackRequest = new RestRequest($"issue/", Method.Post)
                    .AddJsonBody(body);
                response = await client.ExecuteAsync<Issue>(feedbackRequest);
            }
            if (response.StatusCode == HttpStatusCode.Created && response.Data != null)
            {
                Trace.WriteLine($"Issue: id = {response.Data.id}, key = {response.Data.key} successfully created");
                return response.Data.key;
            }
            Trace.WriteLine(response.Content);
            return null;            
        }

        /// <summary>
        /// Runs before any network call, so missing credentials throw at once instead of producing
        /// an unauthorized response.
        /// </summary>
        private void CheckCredentialsNonEmpty()
        {
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(UserToken))
            {
                throw new ArgumentNullException("User name or/and user token are empty");
            }
        }

        /// <summary>
        /// Builds the Basic auth value as the Base64 of the UTF-8 bytes of "user:password"; e.g.
        /// user a and password b encode the text "a:b".
        /// </summary>
        public static string GetEncodedCredentials(string userName, string password)
        {
            string mergedCredentials = $"{userName}:{password}";
            byte[] byteCredentials = UTF8Encoding.UTF8.GetBytes(mergedCredentials);
            return Convert.ToBase64String(byteCredentials);
        }

        public async Task AttachFile(string issueKey, string filePath)
        {
            CheckCredentialsNonEmpty();
            // Plain concatenation, e.g. issue key K-1 gives {URL}issue/K-1/attachments.
            string url = $"{URL}issue/{issueKey}/attachments";
            FileInfo file = new FileInfo(filePath);
            // This setting is process-wide and applies to every later connection that uses
            // ServicePointManager, not only this upload.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            using (HttpClient client = new HttpClient())
            {                
                // The whole file is read into memory before sending; a missing file throws here.
                byte[] f = File.ReadAllBytes(file.FullName);                
                MultipartFormDataContent formData = new MultipartFormDataContent("----MyGreatBoundary");
                var b = new ByteArrayContent(f);

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                    "Basic", GetEncodedCredentials(UserName, UserToken));

                // The no-check header is sent both as a default request header and on the file
                // part.
                client.DefaultRequestHeaders.Add("X-Atlassian-Token", "no-check");

                b.Headers.Add("X-Atlassian-Token", "no-check");
                // The part is named "file" and carries the local file name as its upload name.
                formData.Add(b, "file", file.Name);

                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // A non-success status does not throw; only transport errors surface from this
                // call.
                var response = await client.PostAsync(url, formData);

                var statusCode = response.StatusCode;
                var content = response.Content;

                if (content != null)
                {
                    var responseString = await content.ReadAsStringAsync();
                }
            }
           
        }
    }

    /// <summary>
    /// Document-shaped description model with type defaulting to "doc" and version to "1"; the
    /// lowercase property names become the JSON keys when serialized.
    /// </summary>
    public class Description
    {
        public string type { get; set; } = "doc";
        public string version { get; set; } = "1";
        public Dictionary<string, object> content { get; set; }
    }

    public class DescriptionContent
    {
        public string type { get; set; }
        public string text { get; set; }
        public Dictionary<string, DescriptionContent> content { get; set; }
        public List<ContentMark> marks { get; set; }
    }
    public class ContentMark
    {
        public string type { get; set; }
    }

    public class Project
    {
        public string id { get; set; }
        public string key { get; set; }
    }
    public class IssueType
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// Target type for the issue creation response: AddRequest returns key and writes id to the
    /// trace.
    /// </summary>
    public class Issue
    {
        public string id { get; set; }
        public string key { get; set; }
    }
}
