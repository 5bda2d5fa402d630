// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Essentials namespace: z-order attributes of plots.
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Essentials
{
    public static class ZIndexUtility
    {
        /// <summary>The z-order of a plot (0 is front-most); a view setting, not sent to the driver.</summary>
        public static IIntegerAttribute CreateZIndexAttribute(string helpIdentifier)
        {
            return AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource(helpIdentifier),
                UnitsFactory.CreateMetricUnits(Units.None),
                0,
                int.MaxValue,
                0);
        }
    }
}
