/*
 * Envelope that places a SendDataBase-derived body under the JSON key "request".
 */
using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    public class Request<T> where T : SendDataBase
    {
        [JsonProperty("request")]
        public T Data { get; set; }
    }
}
