// Stand-in for the host program that loads the plug-in: its state actions. Saving the instrument's configuration
// to a file and restoring it into a new instrument (the memento exchange), data capture (the instrument's
// CollectDataForDataCapture) and the export to the test sequencer (the instrument's test-sequencer operations).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.DataCapture;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using Newtonsoft.Json.Linq;

namespace Scope.Host
{
    public sealed partial class ScopeHost
    {
        /// <summary>Save: the host writes the memento's configuration (its exchange with the lexicon) to a file.</summary>
        [Command("export", "<file>")]
        private void Export(string[] args)
        {
            Instrument.ExportConfigurationFile(args[0]);
            var configuration = JObject.Parse(File.ReadAllText(args[0]));
            Print($"{args[0]}: {string.Join(", ", configuration.Properties().Select(property => property.Name))}");
        }

        /// <summary>
        /// Restore: the host creates a new instrument on the device (the instrument's own, unless named) and imports
        /// the file into it; the new instrument replaces the old one, which is closed.
        /// </summary>
        [Command("import", "<file> [device]")]
        private void Import(string[] args)
        {
            var deviceName = args.Length > 1 ? args[1] : Memento.ActiveDevices.First();
            var configuration = JObject.Parse(File.ReadAllText(args[0]));
            var previousDevices = DeviceManager.PreferredDevices.Select(device => device.Name).ToList();
            IHostInstrument instrument = null;
            try
            {
                instrument = CreateInstrument(deviceName);
                instrument.ImportConfiguration(configuration);
            }
            catch
            {
                // The host keeps its instrument.
                instrument?.Close();
                DeviceManager.SetPreferredDevices(previousDevices);
                throw;
            }

            Instrument.Close();
            Instrument = instrument;
            Print($"new instrument on {deviceName}: {string.Join(", ", Memento.Channels.Select(channel => channel.Name.CurrentValue))}");
        }

        /// <summary>Data capture: what the instrument collects, one block per item (name, then its rows), written to the file.</summary>
        [Command("capture", "<file>")]
        private void Capture(string[] args)
        {
            var items = new List<IDataItem>();
            Instrument.CollectDataForDataCapture(items);
            File.WriteAllLines(args[0], items.SelectMany(item => new[] { "# " + item.Name }.Concat(item.GetRows())));
            foreach (var item in items)
            {
                var rows = item.GetRows().ToList();
                Print($"{item.Name}: {rows.Count} rows{(rows.Count > 0 ? ", first " + rows[0] : string.Empty)}");
            }
        }

        /// <summary>Test-sequencer export of the pins named (all when none): driver configurations and session attributes as JSON, written to the file.</summary>
        [Command("teststand", "<file> [pin...]")]
        private void TestStand(string[] args)
        {
            var json = Instrument.TestStandIntegrationOperations.ExportToJson(new TestStandPinCentricExportParameters { Pins = args.Skip(1).ToList() });
            File.WriteAllText(args[0], json);
            var export = JObject.Parse(json);
            foreach (var configuration in export["DriverConfiguration"])
            {
                Print("driver configuration: " + string.Join(", ", ((JObject)configuration).Properties().Select(property => $"{property.Name} {property.Value.ToString(Newtonsoft.Json.Formatting.None)}")));
            }

            Print("session attributes: " + string.Join(", ", export["AttributeList"].Select(attribute => $"{attribute["FullName"]} = {attribute["FormattedCurrentValue"]}")));
        }
    }
}
