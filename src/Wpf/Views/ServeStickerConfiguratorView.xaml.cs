/*
 * Binds the serve-sticker configurator control to its view model through ReactiveUI. Scanner,
 * printer and send checks, the test phone number, the product group tree with its search text, and
 * the save, close and info commands are bound only while the control is active. When the control
 * is deactivated, the shared disposable releases all of them. The constructor also applies a theme
 * from a Splat-registered resource service. Loading starts the view model's load-config command.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class ServeStickerConfiguratorView : UserControl, IViewFor<ServeStickerConfiguratorViewModel>
    {
        /// <summary>
        /// A WPF dependency property holds the view model so it can be set from XAML or bindings;
        /// WhenActivated bindings follow changes to it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ServeStickerConfiguratorViewModel), typeof(ServeStickerConfiguratorView));

        public ServeStickerConfiguratorViewModel ViewModel
        {
            get => (ServeStickerConfiguratorViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Throws if given an object that is not a ServeStickerConfiguratorViewModel.
            set => ViewModel = (ServeStickerConfiguratorViewModel) value;
        }

        public ServeStickerConfiguratorView()
        {
            InitializeComponent();
            
            // Every binding is added to the activation disposable, so it is dropped on
            // deactivation and made again on the next activation.
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel,
                        vm => vm.WindowActive,
                        v => v.Control.Visibility,
                        new TrueToVisibleConverter())
                    .DisposeWith(disposable);
                
                // Two-way binding: typing in SendInput updates TestPhoneNumber, and changes in the
                // view model show in the box.
                this.Bind(ViewModel, 
                        vm => vm.TestPhoneNumber, 
                        v => v.SendInput.Text)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel, 
                        vm => vm.Scanners, 
                        v => v.ScannerComboBox.ItemsSource)
                    .DisposeWith(disposable);
                
                // Two-way, so picking an item in the combo box sets SelectedScanner.
                this.Bind(ViewModel, 
                        vm => vm.SelectedScanner, 
                        v => v.ScannerComboBox.SelectedItem)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, 
                        x => x.CheckScannerCommand,
                        x => x.CheckScannerButton)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel,
                        vm => vm.ScannerStatusMessage,
                        v => v.ScannerStatus.Text)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel,
                        vm => vm.PrinterStatusMessage,
                        v => v.PrinterStatus.Text)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel,
                        vm => vm.SendStatusMessage,
                        v => v.SendStatus.Text)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, 
                        x => x.CheckPrinterCommand,
                        x => x.CheckPrinterButton)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, 
                        x => x.SendTestMessageCommand,
                        x => x.SendButton)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, 
                        x => x.SaveConfigCommand,
                        x => x.ContinueButton)
                    .DisposeWith(disposable);
                
                // Hides the whole control while saving runs, through TrueToHiddenConverter; it
                // follows whichever ViewModel is current and emits nothing while ViewModel is
                // null.
                this.WhenAnyObservable(x => 
                        x.ViewModel.SaveConfigCommand.IsExecuting)
                    .BindTo(this,
                        x => x.Visibility,
                        null,
                        new TrueToHiddenConverter())
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, 
                        x => x.CloseCommand,
                        x => x.CloseButton)
                    .DisposeWith(disposable);
            
                this.BindCommand(ViewModel,
                        x => x.ShowScannerInfoCommand,
                        x => x.CheckScannerInfoButton)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel,
                        x => x.ShowPrinterInfoCommand,
                        x => x.CheckPrinterInfoButton)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel,
                        x => x.ShowSendInfoCommand,
                        x => x.SendInfoButton)
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel,
                        vm => vm.ProductGroupListBindable,
                        v => v.ProductGroupTreeView.ItemsSource)
                    .DisposeWith(disposable);
                
                // Two-way binding: the search box text goes into GroupSearchStr, which can then
                // filter the bound group tree.
                this.Bind(ViewModel,
                        vm => vm.GroupSearchStr,
                        v => v.GroupSearchInput.Text)
                    .DisposeWith(disposable);
                
            });
            
            // Runs after InitializeComponent so the control's Resources exist; if no
            // ResourceService is registered, the null checks skip theming.
            ResourceService resourceService = Locator.Current?.GetService<ResourceService>();
            resourceService?.SetTheme(Resources);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Execute returns a cold observable, so RunAsync is what subscribes and starts the
            // load; its task is not awaited. ViewModel must already be set when Loaded fires.
            ViewModel.LoadConfigCommand.Execute().RunAsync(default);
        }
    }
}
