/*
 * Custom payload fields attached to a push notification; the JSON keys contain spaces and capitals
 * exactly as serialized.
 */
using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    public class Data
    {
        [JsonProperty("Body")]
        public string Body { get; set; }

        [JsonProperty("Main Text")]
        public string MainText { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; } = "Message";

        [JsonProperty("Deeplink")]
        public string Deeplink { get; set; }

        [JsonProperty("Additional Info")]
        public string AdditionalInfo { get; set; }
    }
}
