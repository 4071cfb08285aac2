using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Extensions
{
    public static class ViewManagerExtension
    {
        /// <summary>
        /// Asks for a PIN and whether its user has administrator rights; a cancelled or unknown
        /// PIN gives false.
        /// </summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowPinDialog("Введите пин код администратора");
            return !string.IsNullOrEmpty(pin) && PluginContext.Operations.TryGetUserByPin(pin)?.IsAdministrator == true;
        }
    }
}
