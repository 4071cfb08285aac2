/*
 * Credential fields that every request body carries: auth token and application key.
 */
using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    public class SendDataBase
    {
        [JsonProperty("auth")]
        public string AuthToken { get; set; }

        [JsonProperty("application")]
        public string ApplicationKey { get; set; }
    }
}
