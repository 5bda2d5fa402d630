// Stand-in for the host framework's NationalInstruments.ErrorHandling namespace: instrument error strategies.
using System;
using NationalInstruments.Verification;

namespace NationalInstruments.ErrorHandling
{
    /// <summary>What the host does with an error of an instrument operation.</summary>
    public interface IInstrumentErrorStrategy
    {
        /// <summary>The message shown for the error.</summary>
        string GetErrorMessage(Exception exception);

        /// <summary>Whether the instrument keeps running after the error (else it stops).</summary>
        bool ShouldContinue(Exception exception);
    }

    /// <summary>
    /// Error strategy of an instrument that supports debug sessions: the custom translator is asked first, then the
    /// driver's; the instrument keeps going, so the user can go on in design mode.
    /// </summary>
    public class DebugInstrumentErrorStrategy : IInstrumentErrorStrategy
    {
        public DebugInstrumentErrorStrategy(
            IExceptionTranslator driverExceptionTranslator,
            NationalInstruments.InstrumentFramework.Debug.IDriverOperations driverOperations,
            IExceptionTranslator customExceptionTranslator)
        {
            DriverExceptionTranslator = driverExceptionTranslator;
            DriverOperations = driverOperations;
            CustomExceptionTranslator = customExceptionTranslator;
        }

        public IExceptionTranslator DriverExceptionTranslator { get; }

        public IExceptionTranslator CustomExceptionTranslator { get; }

        public NationalInstruments.InstrumentFramework.Debug.IDriverOperations DriverOperations { get; }

        public virtual string GetErrorMessage(Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            if (CustomExceptionTranslator != null && CustomExceptionTranslator.TryTranslate(exception, out var customMessage))
            {
                return customMessage;
            }

            if (DriverExceptionTranslator != null && DriverExceptionTranslator.TryTranslate(exception, out var driverMessage))
            {
                return driverMessage;
            }

            return exception.Message;
        }

        public virtual bool ShouldContinue(Exception exception) => true;
    }
}
