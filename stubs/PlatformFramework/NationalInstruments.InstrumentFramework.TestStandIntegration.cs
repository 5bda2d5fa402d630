// Stand-in for the host framework's NationalInstruments.InstrumentFramework.TestStandIntegration namespace: test-sequencer export (driver configurations, session attributes) and its configuration values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.InstrumentFramework.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.TestStandIntegration
{
    /// <summary>A value of an exported driver configuration.</summary>
    public interface IConfigurationType
    {
        JToken ToJson();
    }

    /// <summary>A named value of a configuration container.</summary>
    public interface IConfigurationElement
    {
        string Name { get; }

        IConfigurationType Value { get; }
    }

    /// <summary>Named values, in order.</summary>
    public interface IConfigurationContainerValue : IConfigurationType
    {
        IReadOnlyList<IConfigurationElement> Elements { get; }

        void AddConfigurationElementList(params IConfigurationElement[] elements);
    }

    public sealed class ConfigurationElement : IConfigurationElement
    {
        public ConfigurationElement(string name, IConfigurationType value)
        {
            Verifier.VerifyArgumentIsNotNullOrEmpty(name, nameof(name));
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public IConfigurationType Value { get; }
    }

    /// <summary>A text or number.</summary>
    public sealed class ConfigurationSingleValue : IConfigurationType
    {
        public ConfigurationSingleValue(string value)
        {
            Value = value;
        }

        public ConfigurationSingleValue(double value)
        {
            Value = value;
        }

        public ConfigurationSingleValue(int value)
        {
            Value = value;
        }

        public object Value { get; }

        public JToken ToJson() => Value == null ? JValue.CreateNull() : new JValue(Value);

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    /// <summary>A list of values.</summary>
    public sealed class ConfigurationCollectionValue : IConfigurationType
    {
        public ConfigurationCollectionValue(IEnumerable<IConfigurationType> items)
        {
            Items = (items ?? Enumerable.Empty<IConfigurationType>()).ToList();
        }

        public IReadOnlyList<IConfigurationType> Items { get; }

        public JToken ToJson() => new JArray(Items.Select(item => item?.ToJson() ?? JValue.CreateNull()));
    }

    public sealed class ConfigurationContainerValue : IConfigurationContainerValue
    {
        private readonly List<IConfigurationElement> _elements;

        public ConfigurationContainerValue(params IConfigurationElement[] elements)
            : this((IEnumerable<IConfigurationElement>)elements)
        {
        }

        public ConfigurationContainerValue(IEnumerable<IConfigurationElement> elements)
        {
            _elements = (elements ?? Enumerable.Empty<IConfigurationElement>()).ToList();
        }

        public IReadOnlyList<IConfigurationElement> Elements => _elements;

        public void AddConfigurationElementList(params IConfigurationElement[] elements)
        {
            _elements.AddRange(elements ?? Array.Empty<IConfigurationElement>());
        }

        public JToken ToJson()
        {
            var json = new JObject();
            foreach (var element in _elements)
            {
                json[element.Name] = element.Value?.ToJson() ?? JValue.CreateNull();
            }

            return json;
        }
    }

    /// <summary>What the user chose to export: the instrument's name in the sequence, and the pins and sites (empty: all).</summary>
    public class TestStandPinCentricExportParameters
    {
        public string InstrumentName { get; init; }

        public IReadOnlyCollection<string> Pins { get; init; } = Array.Empty<string>();

        public IReadOnlyCollection<int> Sites { get; init; } = Array.Empty<int>();
    }

    /// <summary>
    /// The driver configuration of one instrument session exported to the test sequencer: instrument, resource
    /// (devices), model and the exported pins. Instruments derive from it to add their own parts.
    /// </summary>
    public record TestStandDriverConfiguration
    {
        public TestStandDriverConfiguration(string instrumentName, string resourceName, string modelName, IReadOnlyList<string> pins)
        {
            InstrumentName = instrumentName ?? string.Empty;
            ResourceName = resourceName ?? string.Empty;
            ModelName = modelName ?? string.Empty;
            Pins = pins ?? Array.Empty<string>();
        }

        public string InstrumentName { get; init; }

        public string ResourceName { get; init; }

        public string ModelName { get; init; }

        public IReadOnlyList<string> Pins { get; init; }

        public virtual IConfigurationContainerValue ToConfiguration()
        {
            return new ConfigurationContainerValue(
                new ConfigurationElement(nameof(InstrumentName), new ConfigurationSingleValue(InstrumentName)),
                new ConfigurationElement(nameof(ResourceName), new ConfigurationSingleValue(ResourceName)),
                new ConfigurationElement(nameof(ModelName), new ConfigurationSingleValue(ModelName)),
                new ConfigurationElement(nameof(Pins), new ConfigurationCollectionValue(Pins.Select(pin => new ConfigurationSingleValue(pin)))));
        }

        /// <summary>Merges configurations of the same instrument: their pins are added to this one's.</summary>
        public virtual TestStandDriverConfiguration MergeWith(IEnumerable<TestStandDriverConfiguration> additionalDriverConfigurations)
        {
            var additional = (additionalDriverConfigurations ?? Enumerable.Empty<TestStandDriverConfiguration>()).ToList();
            if (!additional.Any())
            {
                return this;
            }

            return this with { Pins = Pins.Concat(additional.SelectMany(configuration => configuration.Pins)).Distinct().ToList() };
        }
    }

    /// <summary>What the host asks of an instrument when exporting to the test sequencer.</summary>
    public interface ITestStandIntegrationOperations
    {
        IEnumerable<TestStandDriverConfiguration> CollectDriverConfigurations(
            TestStandPinCentricExportParameters parameters,
            IReadOnlyDictionary<string, IEnumerable<string>> pinsToExportByChannelSource);

        /// <summary>The pins of each hardware channel source, filtered by the parameters' pins and sites.</summary>
        IReadOnlyDictionary<string, IEnumerable<string>> GetPinsToExportByChannelSource(TestStandPinCentricExportParameters parameters);

        IEnumerable<IAttributeDisplayInformation> CollectSessionAttributes();

        /// <summary>The export as JSON text: driver configurations (DriverConfiguration) and session attributes (AttributeList).</summary>
        string ExportToJson(TestStandPinCentricExportParameters parameters);
    }

    /// <summary>
    /// The host's part of the export: the instrument's base driver configuration (instrument, devices, model, pins);
    /// instruments override the collection to add their parts and give their session attributes.
    /// </summary>
    public abstract class BaseTestStandIntegrationOperations<TMemento, TDriverOperations> : ITestStandIntegrationOperations
        where TMemento : BaseInstrumentMemento
    {
        protected BaseTestStandIntegrationOperations(TMemento memento, TDriverOperations driverOperations)
        {
            Verifier.VerifyArgumentIsNotNull(memento, nameof(memento));
            Memento = memento;
            DriverOperations = driverOperations;
        }

        protected TMemento Memento { get; }

        protected TDriverOperations DriverOperations { get; }

        protected IDeviceManager DeviceManager => Memento.DeviceManager;

        public IEnumerable<TestStandDriverConfiguration> CollectDriverConfigurations(
            TestStandPinCentricExportParameters parameters,
            IReadOnlyDictionary<string, IEnumerable<string>> pinsToExportByChannelSource)
        {
            return OnCollectDriverConfigurations(
                parameters ?? new TestStandPinCentricExportParameters(),
                pinsToExportByChannelSource ?? new Dictionary<string, IEnumerable<string>>()).ToList();
        }

        public IReadOnlyDictionary<string, IEnumerable<string>> GetPinsToExportByChannelSource(TestStandPinCentricExportParameters parameters)
        {
            parameters ??= new TestStandPinCentricExportParameters();
            var pinsBySource = new Dictionary<string, IEnumerable<string>>();
            foreach (var channel in Memento.HardwareChannels)
            {
                var source = channel.Source?.CurrentValue;
                if (string.IsNullOrEmpty(source))
                {
                    continue;
                }

                var connections = channel.PinSiteConfiguration?.MappedConnections;
                List<string> pins;
                if (connections != null && connections.Count > 0)
                {
                    pins = connections
                        .Where(pair => parameters.Sites.Count == 0 || parameters.Sites.Contains(pair.Key))
                        .Select(pair => pair.Value.Pin)
                        .Where(pin => parameters.Pins.Count == 0 || parameters.Pins.Contains(pin))
                        .Distinct()
                        .ToList();
                }
                else
                {
                    pins = parameters.Pins.Count == 0 || parameters.Pins.Contains(source) ? new List<string> { source } : new List<string>();
                }

                if (pins.Count > 0)
                {
                    pinsBySource[source] = pins;
                }
            }

            return pinsBySource;
        }

        public IEnumerable<IAttributeDisplayInformation> CollectSessionAttributes()
        {
            return (CollectSessionAttributesForTestStandExport() ?? Enumerable.Empty<IAttributeDisplayInformation>()).ToList();
        }

        public string ExportToJson(TestStandPinCentricExportParameters parameters)
        {
            var configurations = CollectDriverConfigurations(parameters, GetPinsToExportByChannelSource(parameters));
            var json = new JObject
            {
                ["DriverConfiguration"] = new JArray(configurations.Select(configuration => configuration.ToConfiguration().ToJson())),
                ["AttributeList"] = new JArray(CollectSessionAttributes().Select(attribute => new JObject
                {
                    ["FullName"] = attribute.Name,
                    ["FormattedCurrentValue"] = attribute.Value,
                    ["IsChannelBased"] = !string.IsNullOrEmpty(attribute.ChannelName),
                    ["Channel"] = attribute.ChannelName ?? string.Empty,
                })),
            };
            return json.ToString(Formatting.Indented);
        }

        /// <summary>The base configuration: one for the instrument's devices with every exported pin.</summary>
        protected virtual IEnumerable<TestStandDriverConfiguration> OnCollectDriverConfigurations(
            TestStandPinCentricExportParameters parameters,
            IReadOnlyDictionary<string, IEnumerable<string>> pinsToExportByChannelSource)
        {
            var devices = Memento.ActiveDevices.ToList();
            var modelName = devices.Select(device => DeviceManager?.GetDeviceInformation(device)?.ModelName).FirstOrDefault(name => !string.IsNullOrEmpty(name));
            var pins = pinsToExportByChannelSource.Values.SelectMany(values => values ?? Enumerable.Empty<string>()).Distinct().ToList();
            var instrumentName = string.IsNullOrEmpty(parameters?.InstrumentName) ? Memento.InstrumentName : parameters.InstrumentName;
            yield return new TestStandDriverConfiguration(instrumentName, string.Join(",", devices), modelName, pins);
        }

        protected virtual IEnumerable<IAttributeDisplayInformation> CollectSessionAttributesForTestStandExport()
        {
            return Enumerable.Empty<IAttributeDisplayInformation>();
        }
    }
}
