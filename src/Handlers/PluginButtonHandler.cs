/*
 * Adds a settings entry to the front's plugins menu. When pressed, it opens the sticker
 * configurator dialog, but only for a user whose PIN has administrator rights. The menu
 * registration is owned by _disposables, so disposing the handler disposes the registration.
 * Errors while opening the dialog are logged rather than passed back to the caller.
 */
using System;
using System.Reactive.Disposables;
using Autofac;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Handlers
{
    [Precreation]
    public class PluginButtonHandler : IEventsHandler, IDisposable
    {
        private readonly IDialogService _dialogService;

        private readonly IDiagnosticService _diagnosticService;

        private readonly ILogger _logger;

        private readonly IOperationService _operationService;

        private readonly CompositeDisposable _disposables = new();

        public PluginButtonHandler(IOperationService operationService,
                                   IDialogService dialogService,
                                   IDiagnosticService diagnosticService,
                                   ILogger logger)
        {
            _dialogService = dialogService;
            _diagnosticService = diagnosticService;
            _logger = logger;
            _operationService = operationService;

            // The label is shown to staff as written; ViewConfigurationNew runs on every press.
            _operationService.AddButtonToPluginsMenu("ServeSticker: Настройка", ViewConfigurationNew).DisposeWith(_disposables);
            _operationService.AddButtonToPluginsMenu("ServeSticker: Диагностика", ViewDiagnostic).DisposeWith(_disposables);
        }

        /// <summary>
        /// Checks admin rights through the view manager from the button press; a non-admin gets a
        /// notification dialog and nothing else opens.
        /// </summary>
        private void ViewConfigurationNew((IViewManager viewManager, IReceiptPrinter receiptPrinter) arg)
        {
            try
            {
                var isAdmin = arg.viewManager.CheckAdminPermission();
                if (!isAdmin)
                {
                    _dialogService.ShowNotification("Ошибка", "Для конфигурации плагина необходимо использовать пин код пользователя с правами администратора.", "Назад");
                    return;
                }

                // Autofac matches NamedParameter by constructor parameter name, so the view
                // model's constructor must name its parameter "viewManager".
                _dialogService.ShowDialog<ServeStickerConfiguratorViewModel>(default(ProcessAttachingType), null, new NamedParameter("viewManager", arg.viewManager));
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private void ViewDiagnostic((IViewManager viewManager, IReceiptPrinter receiptPrinter) args)
        {
            _diagnosticService.GetDiagnosticItems();
        }

        /// <summary>
        /// Disposes the menu button registration.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
        }
    }
}
