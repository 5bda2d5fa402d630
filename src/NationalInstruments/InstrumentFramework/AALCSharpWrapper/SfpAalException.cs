/*
 * Defines an InvalidOperationException subtype for errors raised from SFP AAL, which can
 * optionally carry a numeric error code.
 */
namespace NationalInstruments.InstrumentFramework.AALCSharpWrapper
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// <para> Represents errors that occur during the execution of SFP AAL.</para>
    /// </summary>
    [Serializable]
    class SfpAalException : InvalidOperationException, ISerializable
    {
        public SfpAalException()
        {
        }

        public SfpAalException(string message)
            : base(message)
        {
        }

        public SfpAalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Only this constructor sets ErrorCode; each of the others leaves it at 0.
        /// </summary>
        public SfpAalException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// ErrorCode is neither written to nor read from SerializationInfo, so a deserialized
        /// instance reports 0.
        /// </summary>
        protected SfpAalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public int ErrorCode { get; private set; }
    }
}
