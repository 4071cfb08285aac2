using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services;

/// <summary>
/// Сервис с константами
/// </summary>
public class GeneralConstantsService : IGeneralConstantsService
{
    /// <summary>
    /// Идентификатор с платформы для получения лицензии
    /// </summary>
    public const int PluginLicense = 61040018;
    
    /// <summary>
    /// Текущая версия
    /// </summary>
    public const string Version = "0.2.2";

    /// <inheritdoc />
    public string SentryDsn => "https://SENTRY_PUBLIC_KEY@sentry.braleria.example/54";
    
    /// <inheritdoc />
    public string ReleaseType => "market";
    
    /// <inheritdoc />
    public int ConectionInterval => 60;
    
    /// <inheritdoc />
    public int PluginLicenseModuleId => PluginLicense;

    /// <inheritdoc />
    public string IikoUserPin => "USER_PIN_PLACEHOLDER";

    /// <inheritdoc />
    public string ReleaseVersion => Version;

    /// <inheritdoc />
    public string ComponentKey => "iiko-braleria-servesticker";

    /// <inheritdoc />
    public string ComponentToken => "COMPONENT_TOKEN_PLACEHOLDER";
    
    ///<inheritdoc/>
    public bool MqConnection => true;
}
