using System.Windows;

namespace NationalInstruments.InstrumentFramework.Scope;

/// <summary>
/// Interaction logic for ScopeResources.xaml
/// </summary>
public partial class ScopeResources : ResourceDictionary
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScopeResources"/> class.
    /// </summary>
    public ScopeResources()
    {
        // Loads the dictionary defined in ScopeResources.xaml. The shared Instance is created
        // once, when the type initialises.
        InitializeComponent();
    }

    // Keys of the styles in ScopeResources.xaml that code looks up.
    public const string DisplayToolbarButtonStyle = nameof(DisplayToolbarButtonStyle);
    public const string FFTChannelButtonStyle = nameof(FFTChannelButtonStyle);
    public const string MathChannelButtonStyle = nameof(MathChannelButtonStyle);
    public const string SettingsButtonStyle = nameof(SettingsButtonStyle);
    public const string MathChannelHeaderItemsControlStyle = nameof(MathChannelHeaderItemsControlStyle);
    public const string ScopeChannelHeaderItemsControlStyle = nameof(ScopeChannelHeaderItemsControlStyle);
    public const string ScopeConfigurationItemsControlStyle = nameof(ScopeConfigurationItemsControlStyle);
    public const string ScopeConfigurationItemsControlStyleFourColumns = nameof(ScopeConfigurationItemsControlStyleFourColumns);
    public const string ScopeInactiveChannelItemsControlStyle = nameof(ScopeInactiveChannelItemsControlStyle);
    public const string TriggerSourceRowItemsControlStyle = nameof(TriggerSourceRowItemsControlStyle);

    /// <summary>
    /// Gets an instance of the <see cref="ScopeResources"/> class.
    /// </summary>
    public static ScopeResources Instance { get; } = new ScopeResources();
}
