/*
 * Declares a framework-specific exception type with no members of its own; each constructor passes
 * its arguments straight to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;


namespace NationalInstruments.InstrumentFramework.Scope
{
    [Serializable]
    public class InstrumentFrameworkException : Exception, ISerializable
    {
        public InstrumentFrameworkException()
            : base()
        {
        }

        public InstrumentFrameworkException(string message)
            : base(message)
        {
        }

        public InstrumentFrameworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that restores the base exception's state; there are no extra
        /// fields to read.
        /// </summary>
        protected InstrumentFrameworkException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
