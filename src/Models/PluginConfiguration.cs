/*
 * Settings read once at startup and again on each change: push service keys, the scanner's serial
 * port name, a welcome URI and a list of product group ids.
 */
using System;
using System.Collections.Generic;
using Plugin.App.Models.PushWoosh;

namespace Plugin.App.Models
{
    /// <summary>
    /// Declared as a record, so equality compares property values, while the list itself is
    /// compared by reference.
    /// </summary>
    public record PluginConfiguration
    {
        public PushWooshConfiguration PushWoosh { get; set; }

        public string SerialPortName { get; set; }

        public string WelcomeUri { get; set; }

        public List<Guid> ProductGroups { get; set; }
    }
}
