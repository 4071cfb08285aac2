using System.Collections.Generic;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalMonitoring.Sdk.Models;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services;

/// <summary>
/// Сервис диагностики работы плагин (Реклама, сервер лояльности и т.д.)
/// </summary>
public class DiagnosticService : IDiagnosticService, System.IDisposable
{
    /// <summary>
    /// Плагин - Конфигурация
    /// </summary>
    private readonly PluginConfiguration _pluginConfiguration;

    /// <summary>
    /// Сервис работы с устройствами в СОМ порту устройства
    /// </summary>
    private readonly IDeviceService _deviceService;
    
    /// <summary>
    /// Сервис отправки Push уведомлений через PushWoosh
    /// </summary>
    private readonly IPushWooshService _pushWooshService;

    /// <summary>
    /// Сервис работы с принтером этикеток
    /// </summary>
    private readonly IStickPrinterService  _stickPrinterService;
    
    /// <summary>
    /// Диагностика работы плагина, сервис обработки диагностических элементов
    /// </summary>
    private readonly IDiagnosticItemProcessingService _diagnosticItemProcessingService;

    /// <summary>
    /// Сервис конфигурирования работы темерального сервиса
    /// </summary>
    private readonly ITerminalServiceConfiguration _terminalServiceConfiguration;

    /// <summary>
    /// Сервис с константами от разработчика
    /// </summary>
    private readonly IGeneralConstantsService _constantsService;
    
    public DiagnosticService(
        IDeviceService deviceService,
        IPushWooshService pushWooshService,
        IStickPrinterService stickPrinterService,
        IDiagnosticItemProcessingService diagnosticItemProcessingService,
        ConfigurationService<PluginConfiguration> configurationService,
        ITerminalServiceConfiguration terminalServiceConfiguration,
        IGeneralConstantsService constantsService
        )
    {
        _deviceService = deviceService;
        _pushWooshService = pushWooshService;
        _stickPrinterService = stickPrinterService;
        _diagnosticItemProcessingService = diagnosticItemProcessingService;
        _terminalServiceConfiguration = terminalServiceConfiguration;
        _constantsService = constantsService;
        
        _pluginConfiguration = configurationService.Get();
    }
    
    /// <inheritdoc />
    public IEnumerable<DiagnosticItem> GetDiagnosticItems()
    {
        var data = new List<DiagnosticItem>
        {
            DiagnosticAccessPushWoosh(),
            DiagnosticAccessSerialPort(),
            DiagnosticAccessStickerPrinter()
        };

        // Передаём результат диагностики на обработку
        foreach (var diagnosticItem in data)
        {
            diagnosticItem.Id = System.Guid.NewGuid();
            diagnosticItem.TerminalId = _terminalServiceConfiguration.DeviceGuid;
            diagnosticItem.ComponentKey = _constantsService.ComponentKey;
            _diagnosticItemProcessingService.AcceptModel(diagnosticItem);
        }
        
        // Возвращаем результат
        return data;
    }

    /// <summary>
    /// Диагностика принтера этикеток
    /// </summary>
    private DiagnosticItem DiagnosticAccessStickerPrinter()
    {
        var data = new DiagnosticItem()
        {
            DiagnosticKey = "access_sticker_printer",
            ExecutionTime = System.DateTimeOffset.UtcNow
        };
        var available = _stickPrinterService.IsPrinterAvailable();
        data.Success = available;
        
        // В случаях отсутствия доступа - информационное сообщение
        data.Description = available
            ? string.Empty
            : "Не определить принтер этикеток, проверьте настройки оборудования";

        return data;
    }
    
    /// <summary>
    /// Диагностика PushWoosh
    /// </summary>
    private DiagnosticItem DiagnosticAccessPushWoosh()
    {
        var data = new DiagnosticItem()
        {
            DiagnosticKey = "access_push_woosh",
            ExecutionTime = System.DateTimeOffset.UtcNow
        };
        var available = _pushWooshService.CheckConnection().Result;
        data.Success = available;
        
        // В случаях отсутствия доступа - информационное сообщение
        data.Description = available
            ? string.Empty
            : "Отправка push уведомлений не возможна, проверьте настройки доступа и доступность интернет подключения";

        return data;
    }
    
    /// <summary>
    /// Диагностика подключения по COM порту
    /// </summary>
    private DiagnosticItem DiagnosticAccessSerialPort()
    {
        var data = new DiagnosticItem()
        {
            DiagnosticKey = "access_serial_port",
            ExecutionTime = System.DateTimeOffset.UtcNow
        };
        var available = _deviceService.IsPortAvailable(_pluginConfiguration.SerialPortName);
        data.Success = available;
        
        // В случаях отсутствия доступа - информационное сообщение
        data.Description = available
            ? string.Empty
            : $"Не удалось выполнить подключение к сканеру по порту {_pluginConfiguration.SerialPortName}";

        return data;
    }

    public void Dispose()
    {
    }
}
