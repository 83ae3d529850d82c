/*
 * Json.NET wrapper holding the report's fixed settings. When writing, it uses camel-case names,
 * drops null values and skips reference loops. When reading, it keeps going past errors instead of
 * stopping.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ReportingEngine
{
    public static class JsonSerializer
    {
        public static string Serialize(object data, bool pretty = false)
        {
            return JsonConvert.SerializeObject(data, new JsonSerializerSettings
            {
                Formatting = pretty ? Formatting.Indented : Formatting.None,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
        }

        public static T Deserialize<T>(string data)
        {
            // The handler marks every error as handled, so Json.NET does not throw on bad input
            // and the caller may get back a partly filled or default object.
            return JsonConvert.DeserializeObject<T>(data,
                new JsonSerializerSettings
                {
                    Error = (sender, args) => { args.ErrorContext.Handled = true; }
                });
        }
    }
}
