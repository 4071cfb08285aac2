using System;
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
        
        public System.Collections.Generic.Dictionary<string, string> GetTags(IComponentContext context) => new System.Collections.Generic.Dictionary<string, string>();
        
        public void Configuration(ContainerBuilder builder)
        {
            RegistrationExtensions.Register(builder, (Func<IComponentContext, CachingService>) (context => new CachingService())).As<IAppCache>().SingleInstance();
            RegistrationExtensions.RegisterType<DeviceService>(builder).As<IDeviceService>().SingleInstance();
            RegistrationExtensions.RegisterType<KitchenOrderService>(builder).As<IKitchenOrderService>();
            RegistrationExtensions.RegisterType<StickPrinterService>(builder).As<IStickPrinterService>();
            RegistrationExtensions.RegisterType<PushWooshService>(builder).As<IPushWooshService>();
            RegistrationExtensions.RegisterType<ProductGroupService>(builder).As<IProductGroupService>().SingleInstance();
            RegistrationExtensions.RegisterType<DiagnosticService>(builder).As<IDiagnosticService>();
            Locator.CurrentMutable.RegisterLazySingleton(() => new SimpleResourceService(), typeof(ResourceService));
            
            ModuleRegistrationExtensions.RegisterModule(builder, new AutofacHttpClientModule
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
            var _ = container.Resolve<IPushWooshService>().CheckConnection().Result;
            container.Resolve<IProductGroupService>().GetProductGroups(null);
        }

        public void Stop(IContainer container)
        {
        }
        
    }
    
    [PluginLicenseModuleId(61040018)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, GeneralConstantsService>
    {
        protected override LoggerConfiguration GetLoggerConfiguration()
        {
            LoggerConfiguration result1;
            result1 = new LoggerConfiguration();
            return result1;
        }
        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            return base.PreBuild(builder, assembly);
        }
    }
}
