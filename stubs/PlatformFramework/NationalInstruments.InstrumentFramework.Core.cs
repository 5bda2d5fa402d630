// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Core namespace (nine-grid image data).
using System;
using System.Windows;

namespace NationalInstruments.InstrumentFramework.Core
{
    /// <summary>A nine-grid image, named by the resource it comes from; the stand-in host draws nothing.</summary>
    public sealed class NineGridData
    {
        private NineGridData(Uri source)
        {
            Source = source;
        }

        public Uri Source { get; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public static NineGridData FromUri(Uri source)
        {
            return source == null ? null : new NineGridData(source);
        }
    }
}
