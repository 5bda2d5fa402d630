// Stand-in for the host framework's NationalInstruments.Controls.Shell namespace (settings panel part): the layout of a
// settings panel row.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NationalInstruments.Controls.Shell
{
    /// <summary>The style of a settings panel row, and the styles of its cells.</summary>
    public class SettingsPanelRowLayoutInformation
    {
        public SettingsPanelRowLayoutInformation(Style rowStyle)
            : this(rowStyle, null)
        {
        }

        public SettingsPanelRowLayoutInformation(Style rowStyle, IEnumerable<Style> cellStyles)
        {
            RowStyle = rowStyle;
            CellStyles = (cellStyles ?? Enumerable.Empty<Style>()).ToList();
        }

        public Style RowStyle { get; }

        public IReadOnlyList<Style> CellStyles { get; }
    }
}
