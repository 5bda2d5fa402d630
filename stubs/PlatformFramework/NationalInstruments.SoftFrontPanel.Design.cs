// Stand-in for the host framework's NationalInstruments.SoftFrontPanel.Design namespace: soft front panels (exported with MEF as ISoftFrontPanel).
namespace NationalInstruments.SoftFrontPanel.Design
{
    /// <summary>A soft front panel the host can show for an instrument plug-in.</summary>
    public interface ISoftFrontPanel
    {
        /// <summary>Name of the plug-in the panel belongs to.</summary>
        string Identifier { get; }
    }

    public abstract class BaseSoftFrontPanel : ISoftFrontPanel
    {
        protected BaseSoftFrontPanel(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public override string ToString() => Identifier;
    }
}
