/*
 * Describes one push message for the external push service. The three-argument constructor fills
 * every field for a single recipient phone, with fixed flags and immediate sending. The
 * parameterless constructor leaves fields at their defaults, apart from those set by initializers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    public class Notification
    {
        public Notification()
        {
        }

        public Notification(string title, string content, string phone)
        {
            // Title and content go both into this custom Data block and into the localized Title
            // and Content below.
            Data = new Data { AdditionalInfo = string.Empty, Type = "message", MainText = title, Body = content, Deeplink = string.Empty };
            // Takes the local date five days ahead, keeps only the date part and formats it as
            // yyyy-MM-dd, so the time of day is dropped.
            InboxDate = DateTime.Now.AddDays(5).Date.ToString("yyyy-MM-dd");
            // All numeric platform flags are sent as 0.
            MinimizeLink = 0;
            IosSilent = 0;
            AndroidBanner = 0;
            AndroidSilent = 0;
            HuaweiAndroidSilent = 0;
            HuaweiAndroidBanner = 0;
            Link = string.Empty;
            IosAttachment = 0;
            // Literal "now" for the send date.
            SendDate = "now";
            Content = new LangDataObject(content);
            Title = new LangDataObject(title);
            IgnoreUserTimeZone = true;
            // Overwrites the GUID the property initializer already generated; either way, each
            // notification gets its own id.
            TransactionId = Guid.NewGuid();
            // Exactly one recipient, the phone passed in; it is not checked for being empty.
            Users = new List<string>(1) { phone };
        }

        [JsonProperty("data")]
        public Data Data { get; set; }

        [JsonProperty("inbox_date")]
        public string InboxDate { get; set; }

        [JsonProperty("minimize_link")]
        public int MinimizeLink { get; set; }

        [JsonProperty("ios_silent")]
        public int IosSilent { get; set; }

        [JsonProperty("android_banner")]
        public int AndroidBanner { get; set; }

        [JsonProperty("android_silent")]
        public int AndroidSilent { get; set; }

        [JsonProperty("huawei_android_silent")]
        public int HuaweiAndroidSilent { get; set; }

        [JsonProperty("huawei_android_banner")]
        public int HuaweiAndroidBanner { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("ios_attachment")]
        public int IosAttachment { get; set; }

        [JsonProperty("send_date")]
        public string SendDate { get; set; }

        [JsonProperty("content")]
        public LangDataObject Content { get; set; }

        [JsonProperty("title")]
        public LangDataObject Title { get; set; }

        [JsonProperty("ignore_user_timezone")]
        public bool IgnoreUserTimeZone { get; set; }

        [JsonProperty("users")]
        public ICollection<string> Users { get; set; }

        /// <summary>
        /// These initializer defaults also apply to notifications built with the parameterless
        /// constructor.
        /// </summary>
        [JsonProperty("ios_badges")]
        public string IosBadges { get; set; } = "+1";

        [JsonProperty("ios_thread_id")]
        public string IosThreadId { get; set; } = "1";

        [JsonProperty("transactionId")]
        public Guid TransactionId { get; set; } = Guid.NewGuid();
    }
}
