// Stand-in for the maker's terminal monitoring and terminal service SDKs (TerminalMonitoring.Sdk*,
// TerminalService.Sdk*): the monitoring server is not reachable here, so accepted items go to the log.
using System;
using Plugin.Sdk.Models;
using Serilog;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalMonitoring.Sdk.Models;
using TerminalService.Sdk.Interfaces;

namespace TerminalMonitoring.Sdk.Models
{
    public class DiagnosticItem
    {
        public Guid Id { get; set; }
        public Guid TerminalId { get; set; }
        public string ComponentKey { get; set; }
        public string DiagnosticKey { get; set; }
        public DateTimeOffset ExecutionTime { get; set; }
        public bool Success { get; set; }
        public string Description { get; set; }
    }
}

namespace TerminalMonitoring.Sdk.Interfaces
{
    public interface IDiagnosticItemProcessingService
    {
        void AcceptModel(DiagnosticItem item);
    }
}

namespace TerminalMonitoring.Sdk.Services
{
    public class DiagnosticItemProcessingService(ILogger logger) : IDiagnosticItemProcessingService
    {
        public void AcceptModel(DiagnosticItem item)
            => logger.Information("Diagnostic {ComponentKey} {DiagnosticKey} on {TerminalId}: success {Success}. {Description}",
                                  item.ComponentKey, item.DiagnosticKey, item.TerminalId, item.Success, item.Description);
    }
}

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalServiceConfiguration
    {
        Guid DeviceGuid { get; }
    }
}

namespace TerminalService.Sdk
{
    public class TerminalServiceConfiguration(GeneralTerminalInfo generalTerminal) : ITerminalServiceConfiguration
    {
        public Guid DeviceGuid => generalTerminal.TerminalId;
    }
}
