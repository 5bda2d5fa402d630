// Stand-in for the host framework's NationalInstruments.Controls.Numerics namespace: the integer view-model attribute.
using NationalInstruments.InstrumentFramework;

namespace NationalInstruments.Controls.Numerics
{
    public interface IIntegerViewModelAttribute : IValueViewModelAttribute
    {
        /// <summary>Null while the model attribute is not available.</summary>
        long? CurrentValue { get; set; }

        long Minimum { get; }

        long Maximum { get; }
    }
}
