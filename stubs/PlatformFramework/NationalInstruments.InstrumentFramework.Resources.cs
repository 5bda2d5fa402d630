// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Resources namespace: the framework's shared UI strings.
namespace NationalInstruments.InstrumentFramework.Resources
{
    public static class Strings
    {
        public static string Addition => "A + B";

        public static string AdditionOverTwo => "(A + B) / 2";

        public static string AddMarker => "Add Marker";

        public static string AutoTriggered => "Auto Triggered";

        public static string AveragedFFTWaveforms => "Averaged FFT Waveforms";

        public static string AveragedWaveforms => "Averaged Waveforms";

        public static string DataCaptureGroupNameSeparator => " - ";

        public static string Division => "A / B";

        public static string HorizontalAndAcquisition => "Horizontal and Acquisition";

        public static string Input => "Input";

        public static string Multiplication => "A * B";

        public static string Name => "Name";

        public static string Off => "Off";

        public static string On => "On";

        public static string Pins => "Pins";

        public static string RBW => "RBW";

        public static string RunStop => "Run/Stop";

        public static string Stopped => "Stopped";

        public static string Subtraction => "A - B";

        public static string SubtractionOverTwo => "(A - B) / 2";

        public static string Triggered => "Triggered";

        public static string Units => "Units";

        public static string WaitingForTrigger => "Waiting for Trigger";
    }
}
