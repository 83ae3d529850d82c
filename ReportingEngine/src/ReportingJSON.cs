/*
 * Holds the report's stored shape, a list of items each made of an image file name, a title and a
 * text, along with a helper that builds an empty report. The JSON key names are already lower
 * case, so the serializer's camel-case resolver leaves them unchanged.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ReportingEngine
{
    /// <summary>
    /// Helper class for report creation
    /// </summary>
    internal static class ReportConstructorHelper
    {
        /// <summary>
        /// get new list of report items
        /// </summary>
        public static Reporting GetDefaultReport()
        {
            return new Reporting()
            {
                Items = new List<ReportItem>()
            };
        }
    }

    [DataContract]
    public class Reporting
    {
        /// <summary>
        /// If the key is missing from the JSON, the list keeps its empty initial value. If the key
        /// is null, the list becomes null, and the controller treats that as an empty report.
        /// </summary>
        [DataMember]
        [JsonProperty("items")]
        public List<ReportItem> Items { get; set; } = new List<ReportItem>();
    }

    [DataContract]
    public class ReportItem
    {
        /// <summary>
        /// Holds only the file name. The controller combines it with its reporting folder to form
        /// the full path.
        /// </summary>
        [DataMember]
        [JsonProperty("file_name")]
        public string FileName { get; set; }

        [DataMember]
        [JsonProperty("title")]
        public string Title { get; set; }

        [DataMember]
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
