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

    /// <summary>
    /// Gets an instance of the <see cref="ScopeResources"/> class.
    /// </summary>
    public static ScopeResources Instance { get; } = new ScopeResources();
}
