// Stand-in for the host framework's NationalInstruments.Scripting namespace: source search notifications.
namespace NationalInstruments.Scripting
{
    /// <summary>Passed by the host to a hardware channel's configuration (the plug-in does not use its members).</summary>
    public class SourceSearchNotificationHandler
    {
    }
}
