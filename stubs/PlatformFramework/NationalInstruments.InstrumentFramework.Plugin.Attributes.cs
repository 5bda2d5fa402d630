// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Plugin namespace: tier-two panel information of a settings-panel group.
namespace NationalInstruments.InstrumentFramework.Plugin
{
    /// <summary>Which tier-two window and item a settings-panel group opens.</summary>
    public interface ISettingsPanelGroupTierTwoInformation
    {
        string WindowIdentifier { get; }

        string ItemIdentifier { get; }

        HelpSource HelpSource { get; }
    }
}
