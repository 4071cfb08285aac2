using System.Collections.Generic;
using TerminalMonitoring.Sdk.Models;

namespace Plugin.App.Interfaces;

/// <summary>
/// Сервис диагностики работы плагина
/// </summary>
public interface IDiagnosticService
{
    /// <summary>
    /// Выполняет проверки и передаёт их результат сервису мониторинга
    /// </summary>
    IEnumerable<DiagnosticItem> GetDiagnosticItems();
}
