/*
 * Request body for posting a named event for one user with a list of attributes; the auth token
 * and application key come from SendDataBase.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    public class EventAttribute
    {
        [JsonProperty("name")]
        public string Name { get; set; } = "Dish_Name";

        [JsonProperty("drink")]
        public string Drink { get; set; }
    }

    public class EventRequest : SendDataBase
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Event name sent unless a caller replaces it.
        /// </summary>
        [JsonProperty("event")]
        public string Event { get; set; } = "DISH_ready_for_pickup";

        [JsonProperty("attributes")]
        public ICollection<EventAttribute> Attributes { get; set; }
    }
}
