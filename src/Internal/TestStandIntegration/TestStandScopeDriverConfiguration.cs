using NationalInstruments.InstrumentFramework.TestStandIntegration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration
{
    /// <summary>
    /// Contains configuration for exporting instrument data to TestStand, including instrument
    /// measurements.
    /// </summary>
    internal record TestStandScopeDriverConfiguration : TestStandDriverConfiguration
    {
        /// <summary>
        /// Gets the type used when comparing instances of this record for equality.
        /// </summary>
        protected override Type EqualityContract => typeof(TestStandScopeDriverConfiguration);

        /// <summary>
        /// The lists are stored as passed, not copied, so later changes to the caller's lists show
        /// through this record.
        /// </summary>
        public TestStandScopeDriverConfiguration(
            TestStandDriverConfiguration driverConfiguration,
            TestStandScopeMeasurementSettings measurementSettings,
            IReadOnlyList<TestStandScopeMeasurement> measurements,
            IReadOnlyList<TestStandScopeFFTChannel> fftChannels,
            IReadOnlyList<TestStandScopeMathChannel> mathChannels) : base(driverConfiguration)
        {
            MeasurementSettings = measurementSettings;
            Measurements = measurements;
            FFTChannels = fftChannels;
            MathChannels = mathChannels;
        }

        /// <summary>
        /// A container for measurement settings written to TestStand when configuring the scope
        /// measurements for TestStand generated driver APIs.
        /// </summary>
        public TestStandScopeMeasurementSettings MeasurementSettings { get; init; }

        /// <summary>
        /// A container for scope measurements written to TestStand when configuring the scope
        /// measurements for TestStand generated driver APIs.
        /// </summary>
        public IReadOnlyList<TestStandScopeMeasurement> Measurements { get; init; }

        /// <summary>
        /// A container for instrument FFT channels written to TestStand when configuring the scope
        /// measurements for TestStand generated driver APIs.
        /// </summary>
        public IReadOnlyList<TestStandScopeFFTChannel> FFTChannels { get; init; }

        /// <summary>
        /// A container for instrument math channels written to TestStand when configuring the scope
        /// measurements for TestStand generated driver APIs.
        /// </summary>
        public IReadOnlyList<TestStandScopeMathChannel> MathChannels { get; init; }

        /// <inheritdoc/>
        public override IConfigurationContainerValue ToConfiguration()
        {
            // The base configuration is extended in place, so the base elements come first and
            // these four follow.
            var configuration = base.ToConfiguration();

            // Every member is dereferenced here, so a null settings object or list throws instead
            // of exporting an empty entry.
            configuration.AddConfigurationElementList(
                new ConfigurationElement("MeasurementSettings", MeasurementSettings.ToConfiguration()),
                new ConfigurationElement("Measurements",
                    new ConfigurationCollectionValue(Measurements.Select(measurement => measurement.ToConfiguration()))),
                new ConfigurationElement("FFTChannels", new ConfigurationCollectionValue(FFTChannels.Select(fftChannel => fftChannel.ToConfiguration()))),
                new ConfigurationElement("MathChannels", new ConfigurationCollectionValue(MathChannels.Select(mathChannel => mathChannel.ToConfiguration()))));

            return configuration;
        }

        /// <inheritdoc/>
        public override TestStandDriverConfiguration MergeWith(IEnumerable<TestStandDriverConfiguration> additionalDriverConfigurations)
        {
            // Any non-empty input throws; only an empty sequence returns this instance unchanged.
            if (additionalDriverConfigurations.Any())
            {
                // Driver configuration is serialized when the instrument session is created, to
                // reduce complexity and maintenance costs we avoid writing special logic to 
                // support monitor mode; update the driver configuration for all instrument 
                // modes.  (currently only BringUp mode is supported)
                throw new NotSupportedException("This instrument does not support merging TestStand driver configurations.");
            }

            return this;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(nameof(TestStandScopeDriverConfiguration));
            builder.Append(" { ");

            // PrintMembers here always returns true, so the trailing space is always written
            // before the closing brace.
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }

        /// <inheritdoc/>
        protected override bool PrintMembers(StringBuilder builder)
        {
            // The separator goes in only when the base wrote members, which avoids a leading
            // comma.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append(nameof(MeasurementSettings));
            builder.Append(" = ");
            builder.Append(MeasurementSettings);

            builder.Append(", ");
            builder.Append(nameof(Measurements));
            builder.Append(" = ");
            // Lists are appended through their own ToString, so the text shows the list type and
            // not the elements.
            builder.Append(Measurements);

            builder.Append(", ");
            builder.Append(nameof(FFTChannels));
            builder.Append(" = ");
            builder.Append(FFTChannels);

            builder.Append(", ");
            builder.Append(nameof(MathChannels));
            builder.Append(" = ");
            builder.Append(MathChannels);

            return true;
        }
    }
}
