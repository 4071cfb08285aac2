using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    /// <summary>
    /// Результат вызова
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Numeric status returned by the push service.
        /// </summary>
        [JsonProperty("status_code")]
        public int StatusCode { get; set; }

        [JsonProperty("status_message")]
        public string StatusMessage { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft stores nested JSON here as a JToken or a primitive value.
        /// </summary>
        [JsonProperty("response")]
        public object Data { get; set; }
    }
}
