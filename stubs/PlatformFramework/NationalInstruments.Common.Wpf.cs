// Stand-in for the host framework's NationalInstruments.Common namespace (plot part): data annotation keys, plot
// type, and the phosphor (persistence) mode and fade ramp of a plot's brush.
using System.Windows.Media;

namespace NationalInstruments.Common
{
    /// <summary>Keys of the annotations attached to captured data.</summary>
    public enum AnnotationKey
    {
        DataNameIdentifier,
        GroupName,
        ParentName,
    }

    public enum PlotType
    {
        Analog,
    }

    /// <summary>Whether a plot's persistence fades old traces, is frozen, or is off.</summary>
    public enum PhosphorMode
    {
        Off,
        Active,
        Paused,
    }

    /// <summary>What a fade ramp's duration counts.</summary>
    public enum DurationKind
    {
        Time,
    }

    /// <summary>Fades old traces of a persistent plot towards a colour over a duration.</summary>
    public class FadeRamp
    {
        /// <summary>The fade length, in seconds when <see cref="DurationKind"/> is <see cref="Common.DurationKind.Time"/>.</summary>
        public double Duration { get; set; }

        public DurationKind DurationKind { get; set; } = DurationKind.Time;

        public Color FadeColor { get; set; }
    }
}
