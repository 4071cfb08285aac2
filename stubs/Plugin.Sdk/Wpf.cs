// Stand-in for the maker's WPF SDK (Plugin.Sdk.Wpf*): the dialog service, the dialog's router
// screen, and the controls, converters and theme resources the plug-in's view uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;

namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType { None }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowNotification(string title, string message, string buttonText);
        void ShowDialog(Type viewModelType, ProcessAttachingType attachingType, Action onClosed, params Parameter[] parameters);
    }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class DialogServiceExtensions
    {
        public static void ShowDialog<TViewModel>(this IDialogService dialogService, ProcessAttachingType attachingType, Action onClosed, params Parameter[] parameters)
            => dialogService.ShowDialog(typeof(TViewModel), attachingType, onClosed, parameters);
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public class DialogService(ILifetimeScope scope) : IDialogService
    {
        /// <summary>The notification goes to the host's log, where a run can read it.</summary>
        public void ShowNotification(string title, string message, string buttonText)
            => PluginContext.Log.Info($"Notification \"{title}\": {message} [{buttonText}]");

        /// <summary>Shows the view model's view in a modal window; returns when it is closed.</summary>
        public void ShowDialog(Type viewModelType, ProcessAttachingType attachingType, Action onClosed, params Parameter[] parameters)
        {
            using var dialogScope = scope.BeginLifetimeScope();
            var screen = new AppRouterScreen();
            var view = (IViewFor)dialogScope.Resolve(typeof(IViewFor<>).MakeGenericType(viewModelType));
            view.ViewModel = dialogScope.Resolve(viewModelType, parameters.Append(new TypedParameter(typeof(IScreen), screen)));
            screen.View = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            screen.View.ShowDialog();
            onClosed?.Invoke();
        }
    }

    /// <summary>Theme brushes for the plug-in's views.</summary>
    public abstract class ResourceService
    {
        private readonly Dictionary<string, string> _brushes = [];

        protected abstract bool IsDarkTheme { get; }

        public void Load()
        {
            _brushes["BackgroundBrush"] = IsDarkTheme ? "#2D2D30" : "#FFFFFF";
            _brushes["ForegroundBrush"] = IsDarkTheme ? "#FFFFFF" : "#1E1E1E";
        }

        public void SetTheme(ResourceDictionary resources)
        {
            foreach (var brush in _brushes)
            {
                resources[brush.Key] = new BrushConverter().ConvertFromString(brush.Value);
            }
        }
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>The screen of a dialog: its router and the window that shows it.</summary>
    public class AppRouterScreen : IScreen
    {
        public RoutingState Router { get; } = new();
        public Window View { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState { NotPerformed, Success, Failed }

    /// <summary>Text input for a touch screen.</summary>
    public class TouchInputWithDescription : TextBox;

    /// <summary>Overlay shown while the view waits.</summary>
    public class WaitBorder : Border;
}

namespace Plugin.Sdk.Wpf.Converters
{
    public abstract class BoolToVisibilityConverter(Visibility whenTrue, Visibility whenFalse) : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType) => fromType == typeof(bool) && toType == typeof(Visibility) ? 100 : 0;

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = from is true ? whenTrue : whenFalse;
            return true;
        }
    }

    public class TrueToVisibleConverter() : BoolToVisibilityConverter(Visibility.Visible, Visibility.Collapsed);

    public class TrueToHiddenConverter() : BoolToVisibilityConverter(Visibility.Hidden, Visibility.Visible);
}
