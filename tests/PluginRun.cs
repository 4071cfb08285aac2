/*
 * Builds one test run. It creates a temporary folder for the configuration and scanner links,
 * fills the in-memory host with a small menu, a sticker printer and two users, starts a local push
 * server on a free loopback port and saves a configuration. Only then does it create the plug-in's
 * entry point, so all of these are in place when it starts. Tests reach the plug-in's services
 * through its container, send orders, write scans into the socat ptys and poll with WaitUntil.
 * Dispose releases the plug-in, the push server, the scanner processes and the folder, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Clients.General.HttpClient.DI;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.Sdk.Models;
using PushWoosh;
using Resto.Front.Api.InMemory;
using Autofac;
using Serilog.Core;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>
    /// The in-memory host with a menu, a sticker printer, users, a local push server and a scanner
    /// pty; behind the licence, it starts the plug-in as the host does once a licence is granted.
    /// </summary>
    public sealed class PluginRun : IDisposable
    {
        /// <summary>
        /// The push server is started and the configuration is saved with the same two keys, so
        /// requests are accepted unless a test changes one.
        /// </summary>
        public const string ApplicationCode = "APP-CODE", AuthToken = "AUTH-TOKEN";
        /// <summary>
        /// A new folder for each run. It serves as the host's configs directory and holds the
        /// scanner links, and Dispose deletes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly InMemoryHost Host;
        public readonly PushWooshServer Push;
        public readonly PluginConfiguration Config;
        public readonly ProductGroup Drinks, Coffee, Desserts;
        public readonly Product Latte, Cake, Syrup;
        public readonly EntryPoint Plugin;
        /// <summary>
        /// socat processes keyed by the pty link path that OpenScanner returns. Scan writes to the
        /// matching one.
        /// </summary>
        private readonly Dictionary<string, Process> _scanners = [];

        public PluginRun(Action<PluginConfiguration> configure = null)
        {
            Directory.CreateDirectory(Folder);
            // A fresh host process: CachingService instances share one default cache.
            CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            // The terminals group's only section. Латте, Чизкейк and Сироп are placed in it.
            var section = new RestaurantSection(Guid.NewGuid());
            Host = new InMemoryHost(Folder, new TerminalsGroup(Guid.NewGuid(), [section]));
            Drinks = new ProductGroup("Напитки");
            Coffee = new ProductGroup("Кофе", Drinks);
            Desserts = new ProductGroup("Десерты");
            // Другой зал goes last, so ProductGroups.Last() below reaches it.
            Host.ProductGroups.AddRange([Drinks, Coffee, Desserts, new ProductGroup("Другой зал")]);
            Latte = new Product(Guid.NewGuid(), "Латте", [section]);
            Cake = new Product(Guid.NewGuid(), "Чизкейк", [section]);
            Syrup = new Product(Guid.NewGuid(), "Сироп", [section]);
            Coffee.Products.Add(Latte);
            Desserts.Products.Add(Cake);
            // Its Пицца lies in a section outside the terminals group.
            Host.ProductGroups.Last().Products.Add(new Product(Guid.NewGuid(), "Пицца", [new RestaurantSection(Guid.NewGuid())]));
            Host.StickerPrinter = new Printer(Guid.NewGuid());
            // 1111 is the administrator's PIN and 2222 is the waiter's.
            Host.Users.AddRange([new User("Админ", "1111", true), new User("Официант", "2222", false)]);

            // Port 0 lets the system pick a free port. The listener is stopped at once so the push
            // server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Push = new PushWooshServer(port, ApplicationCode, AuthToken);
            // This variable points the plug-in's HTTP client at the local server, and it is set
            // before the entry point is created.
            Environment.SetEnvironmentVariable(AutofacHttpClientModule.BaseUrlVariable, Push.BaseUrl);

            Config = new PluginConfiguration
            {
                SerialPortName = OpenScanner("scanner"),
                ProductGroups = [Coffee.Id],
                WelcomeUri = "https://web.norvimex.example/main/ru/#Xm",
                PushWoosh = new() { ApplicationKey = ApplicationCode, AuthorizationKey = AuthToken }
            };
            // Overrides are applied before saving, so the plug-in starts with them, for example a
            // wrong authorization key or a port that does not exist.
            configure?.Invoke(Config);
            NewConfigurationService().Save(Config);
            // Created last, once the configuration file, the printer and the push server exist.
            Plugin = new EntryPoint();
        }

        /// <summary>A service as the plug-in's container joins it.</summary>
        public T Resolve<T>(params Autofac.Core.Parameter[] parameters) => ((IContainer)typeof(Sdk.EntryPointWpfV8<FrontPlugin, GeneralConstantsService>)
            .GetField("_container", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(Plugin)).Resolve<T>(parameters);

        /// <summary>A waiter sends the order's items to the kitchen.</summary>
        public KitchenOrder SendToKitchen(Resto.Front.Api.Data.Orders.IOrder order, params CookingItem[] items)
        {
            // The order goes into the host first, so the plug-in can find it by the kitchen
            // order's base order id when the change event fires.
            Host.Orders.Add(order);
            var kitchenOrder = new KitchenOrder(order.Id, items);
            Host.ChangeKitchenOrder(kitchenOrder);
            return kitchenOrder;
        }

        /// <summary>
        /// A fresh service over the same terminal id and folder. Its CachingService uses the
        /// default cache provider that the constructor resets.
        /// </summary>
        public ConfigurationService NewConfigurationService() => new(new GeneralTerminalInfo(Host.Terminal.Id, Folder), new CachingService(), Logger.None);

        /// <summary>A scanner on a pty: what is written to socat's input arrives on the port.</summary>
        public string OpenScanner(string name)
        {
            var port = Path.Combine(Folder, name);
            // socat links a raw pty with echo off at the port path and copies its own standard
            // input to it. It must be on the PATH.
            _scanners[port] = Process.Start(new ProcessStartInfo("socat", $"STDIN pty,raw,echo=0,link={port}") { UseShellExecute = false, RedirectStandardInput = true });
            // The link appears only once socat runs, and WaitUntil gives it up to ten seconds.
            WaitUntil(() => File.Exists(port));
            return port;
        }

        public void Scan(string port, string text)
        {
            // Each scan ends with CR LF, like a line from the scanner.
            _scanners[port].StandardInput.Write(text + "\r\n");
            _scanners[port].StandardInput.Flush();
        }

        public bool Logged(string text) => Host.LogLines.Any(line => line.Contains(text));

        public static void WaitUntil(Func<bool> condition, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 100 ms until the condition holds or the time runs out. It returns
            // silently on timeout, so callers assert afterwards.
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // The plug-in is released first, then the push server and the socat processes, and the
            // folder last.
            Plugin?.Dispose();
            Push.Dispose();
            foreach (var scanner in _scanners.Values)
            {
                scanner.Kill();
            }
            Directory.Delete(Folder, true);
        }
    }
}
