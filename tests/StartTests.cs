using System.IO;
using System.Linq;
using Resto.Front.Api;
using Xunit;

namespace Plugin.App.Tests
{
    public class StartTests
    {
        [Fact]
        public void HostStartRefusesWithoutLicence()
        {
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                Assert.Equal(1, Program.Main([typeof(EntryPoint).Assembly.Location]));
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Contains("no licence for module 61040018", output.ToString());
        }

        [Fact]
        public void EntryPointStartsThePluginAndDisposingUnloadsIt()
        {
            using var run = new PluginRun();

            // KitchenOrderHandler connected the scanner; PluginButtonHandler put its button on the menu.
            PluginRun.WaitUntil(() => run.Logged($"Connect to [\"{run.Config.SerialPortName}\"] port is success"));
            Assert.True(run.Logged($"Connect to [\"{run.Config.SerialPortName}\"] port is success"));
            Assert.Contains("ServeSticker: Настройка", run.Host.PluginsMenu.Keys);
            Assert.Equal("listTestDevices", run.Push.Received.Single().Method);

            run.Plugin.Dispose();
            Assert.Empty(run.Host.PluginsMenu);
        }
    }
}
