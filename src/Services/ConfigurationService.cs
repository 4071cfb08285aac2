/*
 * Specializes the generic configuration service for PluginConfiguration: the constructor passes
 * terminal info, cache and logger straight to the base, and the two overrides supply the default
 * settings and the XML file name the base works with.
 */
using Plugin.App.Models;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using LazyCache;
using Serilog;

namespace Plugin.App.Services
{
    /// <summary>
    ///     Хранение и извлечение конфигурации плагина с http интеграцией
    /// </summary>
    public class ConfigurationService : ConfigurationService<PluginConfiguration>
    {
        public ConfigurationService(
            GeneralTerminalInfo generalTerminal,
            IAppCache appCache,
            ILogger logger)
            : base(generalTerminal, appCache, logger) { }

        /// <summary>
        /// Returns a new object on every call, so changing one result cannot alter later defaults;
        /// the product group list starts empty rather than null.
        /// </summary>
        protected override PluginConfiguration GetDefaultConfig() =>
            new()
            {
                SerialPortName = "COM4",
                ProductGroups = [],
                WelcomeUri = "https://web.norvimex.example/main/ru/#Xm",
                PushWoosh = new()
                {
                    ApplicationKey = "PUSHWOOSH_APPLICATION_KEY",
                    AuthorizationKey = "PUSHWOOSH_AUTHORIZATION_KEY"
                }
            };

        protected override string ConfigFileName => "servesticker_config.xml";
    }
}
