// Stand-in for the host framework's NationalInstruments.Controls.Graphs namespace: channel source strings ("Dev1/0" = device "Dev1", channel "0").
namespace NationalInstruments.Controls.Graphs
{
    public static class StringExtensions
    {
        /// <summary>The part before the last '/' ("Dev1" of "Dev1/0"); empty when there is none.</summary>
        public static string GetDeviceNameFromChannelSource(string channelSource)
        {
            if (string.IsNullOrEmpty(channelSource))
            {
                return string.Empty;
            }

            int separator = channelSource.LastIndexOf('/');
            return separator < 0 ? string.Empty : channelSource.Substring(0, separator).TrimStart('/');
        }
    }
}
