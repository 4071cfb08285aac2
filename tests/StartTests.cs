/*
 * Starts the plugin through the PluginRun harness and checks its startup effects, then disposes it
 * and checks that the menu is emptied and the port is closed.
 */
using System.Linq;
using Xunit;

namespace Plugin.App.Tests
{
    public class StartTests
    {
        [Fact]
        public void EntryPointStartsThePluginAndDisposingUnloadsIt()
        {
            using var run = new PluginRun();

            // KitchenOrderHandler connected the scanner; PluginButtonHandler put its button on the menu.
            Assert.True(run.Logged($"Connect to [\"{run.Config.SerialPortName}\"] port is success"));
            Assert.Contains("ServeSticker: Настройка", run.Host.PluginsMenu.Keys);
            // Single fails the test unless exactly one push was received.
            Assert.Equal("listTestDevices", run.Push.Received.Single().Method);

            run.Plugin.Dispose();
            Assert.Empty(run.Host.PluginsMenu);
            Assert.True(run.Logged($"Close [\"{run.Config.SerialPortName}\"] port"));
        }
    }
}
