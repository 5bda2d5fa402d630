// Stand-in for the host framework's NationalInstruments.Controls namespace: driver utility, missing device error.
using System;
using NationalInstruments.InstrumentFramework;

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Driver services beside the driver operations: the terminals a session can route to. A device's utility may
    /// also implement ISessionOperations.
    /// </summary>
    public class DriverUtility
    {
        public DriverUtility()
        {
        }

        public DriverUtility(ITerminalsInformation terminalsInformation)
        {
            TerminalsInformation = terminalsInformation;
        }

        public virtual ITerminalsInformation TerminalsInformation { get; }
    }

    /// <summary>The instrument's device is not in the system.</summary>
    public class MissingDeviceException : Exception
    {
        public MissingDeviceException()
            : base("The device is missing from the system.")
        {
        }

        public MissingDeviceException(string message)
            : base(message)
        {
        }
    }
}
