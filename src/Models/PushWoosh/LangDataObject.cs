/*
 * Localized text holder; only the Russian variant is filled, under the key "ru".
 */
using Newtonsoft.Json;

namespace Plugin.App.Models.PushWoosh
{
    public class LangDataObject
    {
        public LangDataObject()
        {
        }

        /// <summary>
        /// Lets one string be wrapped directly, as Notification does for its title and content.
        /// </summary>
        public LangDataObject(string value)
        {
            Ru = value;
        }

        [JsonProperty("ru")]
        public string Ru { get; set; }
    }
}
