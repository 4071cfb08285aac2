/*
 * Batch of notifications sent in one call, carrying the auth token and application key inherited
 * from SendDataBase.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    public class NotificationRequest : SendDataBase
    {
        [JsonProperty("notifications")]
        public ICollection<Notification> Notifications { get; set; }
    }
}
