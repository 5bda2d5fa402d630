// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Dataflow namespace: error codes for the error log.
namespace NationalInstruments.InstrumentFramework.Dataflow
{
    /// <summary>Error codes passed to the host's error log (Log.ReportError).</summary>
    public static class ErrorMessage
    {
        public const uint NoError = 0;
    }
}
