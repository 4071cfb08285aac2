// Stand-in for the maker's plug-in SDK (Plugin.Sdk*): the entry point that builds the Autofac container
// and starts the plug-in, the configuration file service, external data, logging helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;
using System.Xml.Serialization;
using Autofac;
using LazyCache;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalMonitoring.Sdk.Services;
using TerminalService.Sdk;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk
{
    /// <summary>
    /// Created by the host once the licence is granted: builds the container, creates the
    /// [Precreation] handlers and runs the plug-in; disposing it unloads the plug-in.
    /// </summary>
    public abstract class EntryPointWpfV8<TPlugin, TConstants> : IDisposable
        where TPlugin : IFrontPlugin, new()
        where TConstants : IGeneralConstantsService
    {
        private readonly TPlugin _plugin = new();
        private readonly CompositeDisposable _subscription = new();
        private readonly List<Type> _precreationTypes = [];
        private readonly List<object> _handlers = [];
        private readonly IContainer _container;

        protected EntryPointWpfV8()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(PluginContext.Operations).As<IOperationService>();
            builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>();
            builder.RegisterInstance(GetLoggerConfiguration().WriteTo.Sink(new HostLogSink()).CreateLogger()).As<ILogger>();
            builder.RegisterType<TConstants>().As<IGeneralConstantsService>().SingleInstance();
            builder.RegisterInstance(new GeneralTerminalInfo(PluginContext.Operations.GetHostTerminal().Id, PluginContext.ConfigsDirectory));
            builder.RegisterType<ExternalDataService>().As<IExternalDataService>();
            builder.RegisterType<DialogService>().As<IDialogService>();
            builder.RegisterType<DiagnosticItemProcessingService>().As<IDiagnosticItemProcessingService>();
            builder.RegisterType<TerminalServiceConfiguration>().As<ITerminalServiceConfiguration>();
            PreBuild(builder, typeof(TPlugin).Assembly);
            _plugin.Configuration(builder);
            _container = builder.Build();
            _handlers.AddRange(_precreationTypes.Select(type => _container.Resolve(type)));
            _plugin.Run(_container, _subscription);
        }

        protected abstract LoggerConfiguration GetLoggerConfiguration();

        /// <summary>
        /// Registers from the plug-in assembly its configuration service, event handlers, view
        /// models and views.
        /// </summary>
        public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Where WPF is missing (Mono), the types deriving from WPF classes cannot load.
                types = e.Types;
            }

            foreach (var type in types.Where(t => t is { IsClass: true, IsAbstract: false }))
            {
                try
                {
                    Register(builder, type);
                }
                catch (TypeLoadException)
                {
                    // A closure of such a type is listed but cannot be checked either.
                }
            }

            return builder;
        }

        private void Register(ContainerBuilder builder, Type type)
        {
            if (type.BaseType is { IsGenericType: true } baseType && baseType.GetGenericTypeDefinition() == typeof(ConfigurationService<>))
            {
                builder.RegisterType(type).As(baseType).SingleInstance();
            }
            else if (typeof(IEventsHandler).IsAssignableFrom(type))
            {
                builder.RegisterType(type).AsSelf().As<IEventsHandler>().SingleInstance();
                if (type.IsDefined(typeof(PrecreationAttribute), false))
                {
                    _precreationTypes.Add(type);
                }
            }
            else if (typeof(IRoutableViewModel).IsAssignableFrom(type))
            {
                builder.RegisterType(type).AsSelf();
            }
            else if (type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IViewFor<>)) is { } viewFor)
            {
                builder.RegisterType(type).As(viewFor);
            }
        }

        public void Dispose()
        {
            _plugin.Stop(_container);
            _subscription.Dispose();
            foreach (var handler in _handlers.OfType<IDisposable>())
            {
                handler.Dispose();
            }
            _container.Dispose();
        }

        /// <summary>Writes the plug-in's log on to the host's log.</summary>
        private class HostLogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                var text = logEvent.RenderMessage() + (logEvent.Exception is null ? "" : Environment.NewLine + logEvent.Exception);
                if (logEvent.Level >= LogEventLevel.Error)
                    PluginContext.Log.Error(text);
                else if (logEvent.Level == LogEventLevel.Warning)
                    PluginContext.Log.Warn(text);
                else
                    PluginContext.Log.Info(text);
            }
        }
    }
}

namespace Plugin.Sdk.Interfaces
{
    public interface IFrontPlugin
    {
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }

    public interface IGeneralConstantsService
    {
        string ComponentKey { get; }
    }

    /// <summary>Marks a class that handles host events; the entry point registers each one.</summary>
    public interface IEventsHandler;

    public interface IExternalDataService
    {
        string TryGetOrderExternalData(string key, IOrder order);
    }
}

namespace Plugin.Sdk.Attributes
{
    /// <summary>The entry point creates the handler at start instead of on first use.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute;
}

namespace Plugin.Sdk.Extensions
{
    public static class LoggerExtensions
    {
        /// <summary>Marks the events so that the error-reporting sink leaves them out.</summary>
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);
    }
}

namespace Plugin.Sdk.Models
{
    public record GeneralTerminalInfo(Guid TerminalId, string ConfigsDirectory);
}

namespace Plugin.Sdk.Services
{
    /// <summary>Keeps a configuration as an XML file in the host's config folder.</summary>
    public abstract class ConfigurationService<T> where T : class
    {
        private readonly Subject<T> _changed = new();
        private readonly GeneralTerminalInfo _generalTerminal;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected ConfigurationService(GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger)
        {
            _generalTerminal = generalTerminal;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract T GetDefaultConfig();

        protected abstract string ConfigFileName { get; }

        private string FilePath => Path.Combine(_generalTerminal.ConfigsDirectory, ConfigFileName);

        /// <summary>Emits each saved configuration.</summary>
        public IObservable<T> Changed => _changed;

        /// <summary>The configuration last read or saved.</summary>
        public T Get() => _appCache.GetOrAdd(FilePath, () => Load());

        /// <summary>Reads the file; without a readable file, the default configuration.</summary>
        public T Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    using var stream = File.OpenRead(FilePath);
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to read {File}", FilePath);
            }

            return GetDefaultConfig();
        }

        public void Save(T config)
        {
            Directory.CreateDirectory(_generalTerminal.ConfigsDirectory);
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }
            _appCache.Add(FilePath, config);
            _changed.OnNext(config);
        }
    }

    public class ExternalDataService(IOperationService operationService, ILogger logger) : IExternalDataService
    {
        /// <summary>The order's external data under key; null when missing or unreadable.</summary>
        public string TryGetOrderExternalData(string key, IOrder order)
        {
            try
            {
                return operationService.TryGetOrderExternalDataByKey(order, key);
            }
            catch (Exception e)
            {
                logger.WithoutSentry().Warning(e, "Failed to read external data {Key}", key);
                return null;
            }
        }
    }
}
