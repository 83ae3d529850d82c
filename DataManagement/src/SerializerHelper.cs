/*
 * Wraps System.Text.Json to turn parameter objects into JSON text and back, with optional indented
 * output for saved files.
 */
using System.Text.Json;


namespace DataManagement
{
    public static class SerializerHelper
    {

        public static string Serialize<TType>(TType obj, bool pretty = false)
        {
            var options = new JsonSerializerOptions
            {
                WriteIndented = pretty
            };

            return JsonSerializer.Serialize(obj, options);
        }

        public static TType Deserialize<TType>(string str)
        {
            return JsonSerializer.Deserialize<TType>(str);
        }

    }
}
