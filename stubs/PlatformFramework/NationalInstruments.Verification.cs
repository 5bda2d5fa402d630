// Stand-in for the host framework's NationalInstruments.Verification namespace: exception translation.
using System;

namespace NationalInstruments.Verification
{
    /// <summary>Turns an exception of a driver or an instrument into a message for the user.</summary>
    public interface IExceptionTranslator
    {
        bool TryTranslate(Exception exception, out string message);
    }
}
