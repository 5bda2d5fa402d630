// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Converters.Plugin namespace: property visibility marker.
using System;

namespace NationalInstruments.InstrumentFramework.Converters.Plugin
{
    /// <summary>Hides a property from the host's property browsers.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class HiddenAttribute : Attribute
    {
    }
}
