/*
 * Loads and stores the connection settings (service URL, project key, user name and token) as one
 * JSON file whose path defaults to jsd.json, resolved against the current working directory.
 */
using Newtonsoft.Json;
using System.IO;

namespace FeedbackReporter.Jira
{
    public class JSDParametersProvider
    {
        public string ParametersFilePath { get; set; } = "jsd.json";
        public JSDParameters GetJSDParameters()
        {
            if (!File.Exists(ParametersFilePath))
            {
                // A missing file yields null rather than default values; callers must supply their
                // own JSDParameters in that case.
                return null;
            }
            var jsonFileContent = File.ReadAllText(ParametersFilePath);
            var parameters = JsonConvert.DeserializeObject<JSDParameters>(jsonFileContent);
            return parameters;
        }

        public void SaveJSDParameters(JSDParameters jsdParams)
        {
            var jsonString = JsonConvert.SerializeObject(jsdParams);
            // Overwrites the whole file on each save.
            File.WriteAllText(ParametersFilePath, jsonString);
        }
    }

    public class JSDParameters
    {
        public string URL { get; set; } = "https://jira.example/rest/api/2/";
        public string JIRAProjectKey { get; set; } = "MND";
        public string UserName { get; set; }
        public string UserToken { get; set; }
    }
}
