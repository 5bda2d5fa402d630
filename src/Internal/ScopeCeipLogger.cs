using NationalInstruments.Core;
using System.Collections.Generic;
namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Contains elements of scopeTelemetry
    /// </summary>
    internal static class ScopeCeipLogger
    {
        /// <summary>
        /// Usage counter keys recorded each time a channel of that kind is added.
        /// </summary>
        private const string ScopeMathChannelCreated = "INSTRUMENTSTUDIO_SCOPE_CREATE_MATH";
        private const string ScopeFFTChannelCreated = "INSTRUMENTSTUDIO_SCOPE_CREATE_FFT";
        internal const string ScopeTimingManualOverrideEnabledKey = "IF_SCOPE_TIMING_MANUAL_OVERRIDE";   // Product Usage ID
        /// <summary>
        /// Sent together with ScopeTimingManualOverrideEnabledKey on every LogUsage call, so the
        /// two must be changed together.
        /// </summary>
        private const string ScopeTimingManualOverrideEnabledUid = "XM]RVZT[S\\PXVTK]\\K[V`TY\\XKO";  // SecureHash(ScopeManualOverrideEnabledKey)

        /// <summary>
        /// Logs newly created scope math channel
        /// </summary>
        public static void LogCreatedScopeMathChannel()
        {
            CoreEventSource.Log.RecordUsageCount(ScopeMathChannelCreated);
        }

        /// <summary>
        /// Logs newly created scope Spectral channel
        /// </summary>
        public static void LogCreatedScopeFFTChannel()
        {
            CoreEventSource.Log.RecordUsageCount(ScopeFFTChannelCreated);
        }

        /// <summary>
        /// Logs the use of the frequency and phase when doing timing manual override.
        /// </summary>
        /// <param name="enabled"> This should be the value of the ManuallyOverriding property
        /// in the TimingSettings class </param>
        public static void LogTimingManualOverride(bool enabled)
        {
            // The override state is recorded on both enable and disable.
            IDictionary<string, object> metadata = new Dictionary<string, object>{{"Enabled", enabled}};
            CoreEventSource.Log.LogUsage(ScopeTimingManualOverrideEnabledKey, metadata, ScopeTimingManualOverrideEnabledUid);
        }
    }
}
