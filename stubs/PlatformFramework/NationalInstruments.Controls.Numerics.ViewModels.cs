// Stand-in for the host framework's NationalInstruments.Controls.Numerics namespace (formatting part): the arguments a
// value formatter presents a value with.
using System.Globalization;

namespace NationalInstruments.Controls.Numerics
{
    /// <summary>Presents a value for a given owner (may be none) in a given culture.</summary>
    public class ValuePresenterArgs
    {
        public ValuePresenterArgs(object owner, CultureInfo culture)
        {
            Owner = owner;
            Culture = culture ?? CultureInfo.CurrentCulture;
        }

        public object Owner { get; }

        public CultureInfo Culture { get; }
    }
}
