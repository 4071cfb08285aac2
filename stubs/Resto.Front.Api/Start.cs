// Stand-in for the host program's start and its licence check. The licence stand-in refuses every
// module, so the start reads the plug-in's licence module id, asks, says that it was refused and stops.
using System;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.Attributes;

namespace Resto.Front.Api
{
    public static class Licensing
    {
        /// <summary>No licence server is reachable here: no module is ever granted.</summary>
        public static bool IsGranted(int moduleId) => false;
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var assembly = Assembly.LoadFrom(args.Length > 0 ? args[0] : "Plugin.App.dll");
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            foreach (var type in types.Where(t => t != null))
            {
                var licence = type.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.FullName == typeof(PluginLicenseModuleIdAttribute).FullName);
                if (licence == null)
                {
                    continue;
                }

                var moduleId = (int)licence.ConstructorArguments[0].Value;
                if (!Licensing.IsGranted(moduleId))
                {
                    Console.WriteLine($"Plug-in {type.FullName} was not started: no licence for module {moduleId}.");
                    return 1;
                }

                using var plugin = (IDisposable)Activator.CreateInstance(type);
                Console.WriteLine("Plug-in started; press Enter to unload it.");
                Console.ReadLine();
                return 0;
            }

            Console.WriteLine($"No class marked [{nameof(PluginLicenseModuleIdAttribute)}] in {assembly.GetName().Name}.");
            return 2;
        }
    }
}
