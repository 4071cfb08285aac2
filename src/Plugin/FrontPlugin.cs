/*
 * Sets up the plugin's services and starts them up. Configuration registers the services with
 * Autofac, a resource service with Splat and an HTTP client module. Run then resolves from the
 * built container, checks the push service connection and loads product groups. EntryPoint ties
 * FrontPlugin to the WPF entry point base class, where the logger configuration comes from.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Extensions;
using Clients.General.HttpClient.DI;
using Clients.General.HttpClient.Models.Configurations;
using Newtonsoft.Json;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Attributes;
using Plugin.Sdk;
using Serilog;
using System.Reflection;
using Plugin.Sdk.Wpf.Services;
using Splat;
namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
        
        /// <summary>
        /// A new, empty dictionary is returned on every call, so the plugin adds no tags.
        /// </summary>
        public Dictionary<string, string> GetTags(IComponentContext context) => new Dictionary<string, string>();
        
        public void Configuration(ContainerBuilder builder)
        {
            // The cache, device service and product group service are registered as single
            // instances and shared by all resolvers; the other services get a new instance on each
            // resolve, which is Autofac's default.
            builder.Register(context => new CachingService()).As<IAppCache>().SingleInstance();
            builder.RegisterType<DeviceService>().As<IDeviceService>().SingleInstance();
            builder.RegisterType<KitchenOrderService>().As<IKitchenOrderService>();
            builder.RegisterType<StickPrinterService>().As<IStickPrinterService>();
            builder.RegisterType<PushWooshService>().As<IPushWooshService>();
            builder.RegisterType<ProductGroupService>().As<IProductGroupService>().SingleInstance();
            builder.RegisterType<DiagnosticService>().As<IDiagnosticService>();
            // Registered in Splat rather than Autofac because the WPF views look it up through
            // Locator; the lazy factory builds it on first request.
            Locator.CurrentMutable.RegisterLazySingleton(() => new SimpleResourceService(), typeof(ResourceService));
            
            // Gives resolved HTTP clients the push API base address, a one-minute timeout and JSON
            // bodies that leave out null properties and are not indented.
            builder.RegisterModule(new AutofacHttpClientModule
            {
                HttpClientOptions = new HttpClientOptions
                {
                    BaseUrl = "https://api.pushwoosh.com/json/1.3/",
                    Timeout = 1.ToMinutes()
                },
                JsonConvertOptions = new JsonConvertOptions
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Newtonsoft.Json.Formatting.None
                }
            });
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            // Blocks Run until the connection check finishes; its result is discarded.
            _ = container.Resolve<IPushWooshService>().CheckConnection().Result;
            container.Resolve<IProductGroupService>().GetProductGroups(null);
        }

        /// <summary>
        /// No teardown is done here.
        /// </summary>
        public void Stop(IContainer container)
        {
        }
        
    }
    
    [PluginLicenseModuleId(61040018)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, GeneralConstantsService>
    {
        protected override LoggerConfiguration GetLoggerConfiguration()
        {
            // A bare configuration: no sinks or minimum level are set.
            return new LoggerConfiguration();
        }
        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            // Only passes through to the base behaviour.
            return base.PreBuild(builder, assembly);
        }
    }
}
