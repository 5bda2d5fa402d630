// Stand-in for the host framework's NationalInstruments.Semiconductor.Specifications namespace: number formatting modes and tier-two information of settings-panel groups.
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Plugin;

namespace NationalInstruments.Semiconductor.Specifications
{
    public enum DoubleFormattingMode
    {
        /// <summary>SI prefix and a number of significant digits.</summary>
        Metric,
        CustomSignificantDigits,
        DefaultPrecision,
        /// <summary>Shown formatted; the value cannot be edited in place.</summary>
        RejectInlineEditing
    }

    public static class SettingsPanelGroupTierTwoInformationFactory
    {
        public static ISettingsPanelGroupTierTwoInformation CreateSettingsPanelTierTwoInformation(string windowIdentifier, string itemIdentifier, HelpSource helpSource)
        {
            return new SettingsPanelGroupTierTwoInformation(windowIdentifier, itemIdentifier, helpSource);
        }

        private sealed class SettingsPanelGroupTierTwoInformation : ISettingsPanelGroupTierTwoInformation
        {
            public SettingsPanelGroupTierTwoInformation(string windowIdentifier, string itemIdentifier, HelpSource helpSource)
            {
                WindowIdentifier = windowIdentifier;
                ItemIdentifier = itemIdentifier;
                HelpSource = helpSource;
            }

            public string WindowIdentifier { get; }

            public string ItemIdentifier { get; }

            public HelpSource HelpSource { get; }
        }
    }
}
