// Stand-in for the host framework's NationalInstruments.Semiconductor.Specifications namespace: time origin.
namespace NationalInstruments.Semiconductor.Specifications
{
    /// <summary>What time zero of a record refers to.</summary>
    public enum TimeOrigin
    {
        /// <summary>Times are measured from the trigger; the first sample is at the trigger position offset.</summary>
        FirstSampleToTrigger,
        FirstSample,
    }
}
