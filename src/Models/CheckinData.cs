/*
 * Holds the check-in record that KitchenOrderHandler deserializes from an order's "CheckinData"
 * external data. Of its fields, only UserPhone is read there. It serves as the push recipient when
 * the order yields no delivery client phone.
 */
using Newtonsoft.Json;

namespace Plugin.App.Models
{
    public class CheckinData
    {

        /// <summary>
        /// Сюда пишем телефон
        /// </summary>
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }

        /// <summary>
        /// id для связки с программой лояльности
        /// </summary>
        [JsonProperty("origin_user_id")]
        public string OriginId { get; set; }

        [JsonProperty("total_points")]
        public int TotalPoints { get; set; }

        [JsonProperty("last_name")]
        public string FirstName { get; set; }

        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }
    }
}
