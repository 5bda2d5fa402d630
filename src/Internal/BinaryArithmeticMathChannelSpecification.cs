using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Debug;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Describes a math channel to add through the channel queue: two source channels and the
    /// operation between them. The memento creates the <see cref="MathChannel"/> from it.
    /// </summary>
    internal sealed class BinaryArithmeticMathChannelSpecification : IChannelSpecification
    {
        /// <summary>
        /// The function name the memento's CreateChannel matches to create a math channel.
        /// </summary>
        public const string MathFunction = "Binary Arithmetic Math";

        public BinaryArithmeticMathChannelSpecification(string sourceA, string sourceB, MathOperation operation)
        {
            SourceA = sourceA;
            SourceB = sourceB;
            Operation = operation;
        }

        public string SourceA { get; }

        public string SourceB { get; }

        public MathOperation Operation { get; }

        public string Function => MathFunction;

        /// <summary>Gets source A, the channel the math channel is listed under.</summary>
        public string Source => SourceA;

        /// <summary>A software channel belongs to no device.</summary>
        public ulong ProductIdentifier => 0;

        public DevicePresence DevicePresence => DevicePresence.InSystem;
    }
}
