// Stand-in for the host framework's NationalInstruments.Core namespace (error log).
using System;
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    /// <summary>The host's error log: keeps each report and writes it to standard error.</summary>
    public static class Log
    {
        private static readonly List<string> _entries = new List<string>();

        /// <summary>A copy of the reports so far (reports may come from several threads).</summary>
        public static IReadOnlyList<string> Entries
        {
            get
            {
                lock (_entries)
                {
                    return _entries.ToArray();
                }
            }
        }

        public static void ReportError(uint code, string message)
        {
            Write(code, message);
        }

        public static void ReportError(uint code, Exception exception, string message)
        {
            Write(code, message + ": " + exception?.Message);
        }

        public static void ReportErrorInternal(uint code, string message)
        {
            Write(code, message);
        }

        private static void Write(uint code, string message)
        {
            lock (_entries)
            {
                _entries.Add(message);
            }

            Console.Error.WriteLine($"error {code}: {message}");
        }
    }
}
