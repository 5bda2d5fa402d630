// Stand-in for the host framework's NationalInstruments.Controls.Numerics namespace: notification identifiers.
namespace NationalInstruments.Controls.Numerics
{
    /// <summary>Identifies a kind of instrument notification, so the host can tell repeated notifications apart.</summary>
    public enum NotificationIdentifier
    {
        None = 0,
        RecordLengthOutOfRange = 1,
    }
}
