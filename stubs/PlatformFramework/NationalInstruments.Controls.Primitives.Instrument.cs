// Stand-in for the host framework's NationalInstruments.Controls.Primitives namespace: timing of an acquisition.
using NationalInstruments.Semiconductor.Specifications;

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>Where the acquired record sits in time: trigger time, graph center, time per division, acquisition time.</summary>
    public class TimingInformation
    {
        public TimingInformation(double triggerTime, double centerTime, double timePerDivision, double acquisitionTime, TimeOrigin timeOrigin)
        {
            TriggerTime = triggerTime;
            CenterTime = centerTime;
            TimePerDivision = timePerDivision;
            AcquisitionTime = acquisitionTime;
            TimeOrigin = timeOrigin;
        }

        public double TriggerTime { get; }

        public double CenterTime { get; }

        public double TimePerDivision { get; }

        public double AcquisitionTime { get; }

        public TimeOrigin TimeOrigin { get; }
    }
}
