// Stand-in for the host framework's NationalInstruments.Semiconductor.Specifications namespace: driver factory base.
using System;
using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.Verification;

namespace NationalInstruments.Semiconductor.Specifications
{
    /// <summary>
    /// Base of a device's driver factory, and the host's default name validator and driver exception translator.
    /// </summary>
    public abstract class DriverFactory : IDriverFactory
    {
        protected DriverFactory()
        {
        }

        protected DriverFactory(DriverUtility driverUtility)
        {
            DriverUtility = driverUtility;
        }

        public virtual DriverUtility DriverUtility { get; } = new DriverUtility();

        public abstract NationalInstruments.InstrumentFramework.IDriverOperations CreateDriverOperations();

        public static INameValidator CreateNameValidator() => new NameValidator();

        public static IExceptionTranslator CreateDriverExceptionTranslator() => new DriverExceptionTranslator();

        /// <summary>A name is valid when it is not blank, has no control characters and at most 255 characters.</summary>
        private sealed class NameValidator : INameValidator
        {
            public bool IsValidName(string name, out string errorMessage)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    errorMessage = "The name cannot be empty.";
                    return false;
                }

                if (name.Any(char.IsControl))
                {
                    errorMessage = "The name cannot contain control characters.";
                    return false;
                }

                if (name.Length > 255)
                {
                    errorMessage = "The name cannot be longer than 255 characters.";
                    return false;
                }

                errorMessage = string.Empty;
                return true;
            }
        }

        /// <summary>Gives the message of the innermost exception, which is the driver's own error.</summary>
        private sealed class DriverExceptionTranslator : IExceptionTranslator
        {
            public bool TryTranslate(Exception exception, out string message)
            {
                if (exception == null)
                {
                    message = null;
                    return false;
                }

                var innermost = exception;
                while (innermost.InnerException != null)
                {
                    innermost = innermost.InnerException;
                }

                message = innermost.Message;
                return true;
            }
        }
    }
}
