/*
 * Thin wrappers over System.Text.Json. Serialize indents only when pretty is true, and Deserialize
 * uses default options, so property names must match case-sensitively.
 */
using System.Text.Json;

namespace FeedbackReporter
{
    public static class SerializerHelper
    {
        public static string Serialize<TType>(TType obj, bool pretty = false)
        {
            var result = JsonSerializer.Serialize(obj, new JsonSerializerOptions {WriteIndented = pretty});
            return result;
        }

        public static TType Deserialize<TType>(string str)
        {
            var result = JsonSerializer.Deserialize<TType>(str);
            return result;
        }
    }
}
