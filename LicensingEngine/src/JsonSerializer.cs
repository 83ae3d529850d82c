/*
 * Wraps Newtonsoft.Json so the engine always serializes with one fixed set of options and
 * deserializes without throwing on bad members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace LicensingEngine
{
    internal static class JsonSerializer
    {
        public static string Serialize(object data, bool pretty = false)
        {
            // Camel-case names, omitted nulls and ignored reference loops apply to every call;
            // only the layout varies with pretty.
            var settings = new JsonSerializerSettings
            {
                Formatting = pretty ? Formatting.Indented : Formatting.None,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            return JsonConvert.SerializeObject(data, settings);
        }

        public static T Deserialize<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data, new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    // Marking each error handled makes deserialization skip the faulty value and
                    // go on, so callers may get partly filled objects.
                    args.ErrorContext.Handled = true;
                }
            });
        }
    }
}
