using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
#if NATIONALINSTRUMENTS_COREFX
using System.Runtime.Versioning;
#endif

namespace NationalInstruments.Internal
{
    [ExcludeFromCodeCoverage]
    internal class NIAssemblyInfo
    {
        public const string Version = "24.0.0.0";
        public const string ReadableFileVersion = "24.0.0f353";
        public const string FileVersion = "24.0.0.49505";
        public const string ProductVersion = "2024 Q1";
        public const int FileBuildYear = 2024;
    }
}
