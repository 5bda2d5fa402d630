/*
 * Holds one minimum and maximum pair, and Average is their midpoint; for example, a pair of -1 and
 * 3 averages 1.
 */
namespace NationalInstruments.InstrumentFramework.Scope;

public sealed class PeakDetectData
{
    public PeakDetectData(double minimum, double maximum)
    {
            Minimum = minimum;
            Maximum = maximum;
    }

    public double Average
    {
        get
        {
            return (Minimum + Maximum) / 2;
        }
    }

    public double Minimum { get; }

    public double Maximum { get; }
}
