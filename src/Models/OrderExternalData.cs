/*
 * Wraps an external-data payload under the JSON key "data"; the kitchen handler uses it with
 * CheckinData.
 */
using Newtonsoft.Json;

namespace Plugin.App.Models
{
    public class OrderExternalData<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
