// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Conditions.Internal namespace.
using NationalInstruments.Controls.Numerics;

namespace NationalInstruments.InstrumentFramework.Conditions.Internal
{
    public interface IIntegerViewModelAttributeFactory
    {
        IIntegerViewModelAttribute CreateIntegerViewModelAttribute(IAttributeUpdateStrategy attributeUpdater);
    }
}
