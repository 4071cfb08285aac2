/*
 * Drives the plug-in's settings side through the in-memory host: the two plugins-menu buttons, and
 * the configurator view model resolved from the plug-in's container. Its commands check the
 * scanner port, the sticker printer and the push sending, load the saved product groups and filter
 * the group tree by search text. Each test builds its own PluginRun, so the host, the saved
 * configuration, the local push server and the scanner ptys start fresh and are torn down by
 * using. Commands run with Execute().Wait(), which blocks until the command's observable
 * completes, so status messages can be asserted right after.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Autofac;
using Plugin.App.Extensions;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using ReactiveUI;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.App.Tests
{
    public class ConfiguratorTests
    {
        /// <summary>The view model as the dialog service resolves it; the WPF window is left out.</summary>
        private static ServeStickerConfiguratorViewModel Open(PluginRun run)
        {
            // PIN 1111 belongs to the administrator PluginRun adds, so the configurator opens. The
            // IScreen argument goes as a TypedParameter because a null value carries no type that
            // Autofac could match on.
            var viewModel = run.Resolve<ServeStickerConfiguratorViewModel>(new NamedParameter("viewManager", new ViewManager("1111")), new TypedParameter(typeof(IScreen), null));
            // The group tree loads in the background. Two roots are expected: Напитки, with Кофе
            // under it, and Десерты. Другой зал, whose only product lies in a section outside the
            // terminals group, is not expected. WaitUntil does not fail on timeout, so a missing
            // load shows up in the assertions that follow.
            PluginRun.WaitUntil(() => viewModel.ProductGroupList.Count == 2);
            return viewModel;
        }

        [Fact]
        public void NonAdminPressGetsTheNotification()
        {
            using var run = new PluginRun();
            // PIN 2222 belongs to the waiter, who is not an administrator, so the settings button
            // is expected only to log the error notification.
            run.Host.PressPluginsMenuButton("ServeSticker: Настройка", new ViewManager("2222"));
            Assert.True(run.Logged("Notification \"Ошибка\": Для конфигурации плагина необходимо использовать пин код пользователя с правами администратора."));
        }

        [Fact]
        public void LoadConfigMarksTheTreeFromTheSavedGroups()
        {
            using var run = new PluginRun();
            var viewModel = Open(run);
            // A separate ConfigurationService replaces the saved Кофе selection with Десерты after
            // the view model is already open. The marks in the tree must therefore come from
            // reloading, not from what was loaded on opening.
            run.NewConfigurationService().Save(run.Config with { ProductGroups = [run.Desserts.Id] });

            viewModel.LoadConfigCommand.Execute().Wait();

            Assert.Equal(["Десерты", "Напитки"], viewModel.ProductGroupListBindable.Select(g => g.Name));
            // Flattened parent first, the tree reads Десерты, Напитки, Кофе. Only Десерты is
            // marked, so the Кофе saved by PluginRun no longer counts.
            Assert.Equal([("Десерты", true), ("Напитки", false), ("Кофе", false)],
                         viewModel.ProductGroupListBindable.SelectMany(g => g.Flatten()).Select(g => (g.Name, g.Selected)));
        }

        [Fact]
        public void SearchFiltersTheTreeAndKeepsTheSelections()
        {
            using var run = new PluginRun();
            var viewModel = Open(run);
            viewModel.LoadConfigCommand.Execute().Wait();

            // Lower-case коф is expected to match Кофе and keep its parent Напитки as the single
            // root.
            viewModel.GroupSearchStr = "коф";
            PluginRun.WaitUntil(() => viewModel.ProductGroupList.Count == 1);
            var drinks = viewModel.ProductGroupList.Items.Single();
            Assert.Equal(("Напитки", "Кофе"), (drinks.Name, drinks.Children.Single().Name));
            // Marking Напитки while the tree is filtered must survive clearing the search, and it
            // must also mark its child Кофе, as the next assertion shows.
            drinks.Selected = true;

            viewModel.GroupSearchStr = string.Empty;
            PluginRun.WaitUntil(() => viewModel.ProductGroupList.Count == 2);
            Assert.Equal(["Напитки", "Кофе"], viewModel.ProductGroupList.Items.SelectMany(g => g.Flatten()).Where(g => g.Selected).Select(g => g.Name));
        }

        [Fact]
        public void CheckScannerOpensTheSelectedPort()
        {
            using var run = new PluginRun();
            var viewModel = Open(run);
            // A second pty serves as the chosen port, and checking it gives УСПЕШНО. A path with
            // no device behind it gives ОШИБКА.
            viewModel.SelectedScanner = run.OpenScanner("scanner2");
            viewModel.CheckScannerCommand.Execute().Wait();
            Assert.Equal("УСПЕШНО", viewModel.ScannerStatusMessage);

            viewModel.SelectedScanner = "/nonexistent/scanner";
            viewModel.CheckScannerCommand.Execute().Wait();
            Assert.Equal("ОШИБКА", viewModel.ScannerStatusMessage);
        }

        [Fact]
        public void CheckPrinterPrintsTheTestSticker()
        {
            using var run = new PluginRun();
            var viewModel = Open(run);
            viewModel.CheckPrinterCommand.Execute().Wait();
            Assert.Equal("УСПЕШНО", viewModel.PrinterStatusMessage);
            Assert.Contains("плагин для работы с этикетками", run.Host.StickerPrinter.Printed.Single().Markup.Value);

            // With no sticker printer, the host returns null for it, and the same check now
            // reports ОШИБКА.
            run.Host.StickerPrinter = null;
            viewModel.CheckPrinterCommand.Execute().Wait();
            Assert.Equal("ОШИБКА", viewModel.PrinterStatusMessage);
        }

        [Fact]
        public void SendTestShowsWhetherThePushWasSent()
        {
            using var run = new PluginRun();
            var viewModel = Open(run);
            viewModel.TestPhoneNumber = "79990001122";
            viewModel.SendTestMessageCommand.Execute().Wait();
            Assert.Equal("УСПЕШНО", viewModel.SendStatusMessage);
            // The local push server records each request. The test number must appear as the
            // single recipient of the createMessage call.
            Assert.Equal("79990001122", run.Push.Received.Single(r => r.Method == "createMessage").Request["notifications"].Single()["users"].Single());

            // Stopping the local server makes the next send fail, so the status turns to ОШИБКА.
            run.Push.Dispose();
            viewModel.SendTestMessageCommand.Execute().Wait();
            Assert.Equal("ОШИБКА", viewModel.SendStatusMessage);
        }

        [Fact]
        public void InfoButtonsShowTheirNotifications()
        {
            using var run = new PluginRun();
            var viewModel = Open(run);
            viewModel.ShowScannerInfoCommand.Execute().Wait();
            viewModel.ShowPrinterInfoCommand.Execute().Wait();
            viewModel.ShowSendInfoCommand.Execute().Wait();
            // Logged matches by substring, so only the start of each notification text is given.
            Assert.True(run.Logged("Notification \"ПОРТ СКАНЕРА\": Выберите порт"));
            Assert.True(run.Logged("Notification \"НАСТРОЙКА ПРИНТЕРА\": Для проверки корректности работы принтера"));
            Assert.True(run.Logged("Notification \"НАСТРОЙКА ОТПРАВКИ ПУШ-СООБЩЕНИЙ\": Для проверки корректности отправки"));
        }

        [Fact]
        public void SavedSelectionPrintsFromTheNextKitchenOrder()
        {
            using var run = new PluginRun();
            var configurationService = run.Resolve<ConfigurationService<PluginConfiguration>>();
            // The plug-in's own configuration service saves Десерты in place of Кофе. No command
            // reloads anything, so the saved selection must reach the kitchen handling by itself.
            configurationService.Save(configurationService.Get() with { ProductGroups = [run.Desserts.Id] });

            var cake = new ProductItem(run.Cake, []);
            // Only the Чизкейк item belongs to a selected group now, so exactly one sticker is
            // expected, with its QR code ending in that item's id. The Латте item gets no sticker.
            run.SendToKitchen(KitchenFlowTests.Delivery with { Id = Guid.NewGuid() }, new ProductItem(run.Latte, []), cake);
            PluginRun.WaitUntil(() => run.Host.StickerPrinter.Printed.Count == 1);
            Assert.EndsWith(cake.Id.ToString(), run.Host.StickerPrinter.Printed.Single().Markup.Element("qrcode").Value);
        }

        [Fact]
        public void DiagnosticsButtonReportsEachCheck()
        {
            // The configure hook runs before the configuration is saved, so the plug-in starts on
            // a port that does not exist. With the printer also removed, two of the three checks
            // should fail.
            using var run = new PluginRun(config => config.SerialPortName = "/nonexistent/scanner");
            run.Host.StickerPrinter = null;
            // The PIN dialog is cancelled (null), yet all three checks are still expected in the
            // log.
            run.Host.PressPluginsMenuButton("ServeSticker: Диагностика", new ViewManager(null));

            // The doubled braces leave {0} and {1} in the interpolated string for string.Format.
            // With access_serial_port and false it gives "access_serial_port" on the terminal id
            // followed by ": success False", since a bool formats as False.
            var diagnostic = $"Diagnostic \"iiko-braleria-servesticker\" \"{{0}}\" on {run.Host.Terminal.Id}: success {{1}}";
            Assert.True(run.Logged(string.Format(diagnostic, "access_push_woosh", true)));
            Assert.True(run.Logged(string.Format(diagnostic, "access_serial_port", false)));
            Assert.True(run.Logged(string.Format(diagnostic, "access_sticker_printer", false)));
        }
    }
}
