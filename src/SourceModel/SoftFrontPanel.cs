using System.ComponentModel.Composition;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SoftFrontPanel.Design;

namespace NationalInstruments.InstrumentFramework.Scope.SourceModel
{
    /// <summary>
    /// Defines a soft front panel for the package.
    /// </summary>
    [Export(typeof(ISoftFrontPanel))]
    public sealed class SoftFrontPanel : BaseSoftFrontPanel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SoftFrontPanel()
            : base("NationalInstruments.InstrumentFramework.Scope")
        {
        }
    }
}
