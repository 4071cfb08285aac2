/*
 * Two credentials for the push service, stored inside PluginConfiguration.
 */
namespace Plugin.App.Models.PushWoosh
{
    public class PushWooshConfiguration
    {
        public string AuthorizationKey { get; set; }

        public string ApplicationKey { get; set; }
    }
}
