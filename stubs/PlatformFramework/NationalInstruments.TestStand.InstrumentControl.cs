// Stand-in for the host framework's NationalInstruments.TestStand.InstrumentControl namespace: state shown beside an attribute value.
namespace NationalInstruments.TestStand.InstrumentControl
{
    /// <summary>State flag of an enum value or attribute shown to the user.</summary>
    public enum AttributeStateNotification
    {
        None = 0,
        Warning = 1,
        Error = 2,
    }
}
