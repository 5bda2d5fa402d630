// Stand-in for the host framework's root namespace NationalInstruments (argument checks).
using System;

namespace NationalInstruments
{
    /// <summary>Argument and value checks used throughout the plug-in.</summary>
    public static class Verifier
    {
        public static void VerifyArgumentIsNotNull(object argument, string name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void VerifyArgumentIsNotNullOrEmpty(string argument, string name)
        {
            if (string.IsNullOrEmpty(argument))
            {
                throw new ArgumentException("Value cannot be null or empty.", name);
            }
        }

        public static void VerifyValueIsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new InvalidOperationException(name + " is null.");
            }
        }
    }
}
