// Stand-in for the host framework's NationalInstruments.Controls.Graphs namespace: pin map service, notification presentation.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;

namespace NationalInstruments.Controls.Graphs
{
    /// <summary>Where an instrument panel shows its notifications.</summary>
    public enum InstrumentNotificationPresentationType
    {
        Default = 0,
        AlertOverVisualization = 1,
    }

    /// <summary>
    /// The host's pin map: a loaded pin map makes the file valid and lists its connections (pin, site, instrument channel);
    /// clearing it makes the instruments pin-unaware again.
    /// </summary>
    public class PinMapService : IPinMapService
    {
        private List<IConnection> _connections = new List<IConnection>();

        public event EventHandler PinMapChanged;

        public bool FileIsValid { get; private set; }

        public IReadOnlyList<IConnection> Connections => _connections;

        public IReadOnlyList<int> Sites => _connections.Select(connection => connection.Site).Where(site => site >= 0).Distinct().OrderBy(site => site).ToList();

        public void LoadPinMap(IEnumerable<IConnection> connections)
        {
            Verifier.VerifyArgumentIsNotNull(connections, nameof(connections));
            _connections = connections.ToList();
            FileIsValid = true;
            PinMapChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            _connections = new List<IConnection>();
            FileIsValid = false;
            PinMapChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
