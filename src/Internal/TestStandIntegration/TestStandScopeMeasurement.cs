/*
 * Describes one scope measurement by name, with a required source and an optional second source,
 * and serializes it for TestStand.
 */
using NationalInstruments.InstrumentFramework.TestStandIntegration;

using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration
{
	internal record TestStandScopeMeasurement
	{
		public string Name { get; init; }

		public TestStandScopeMeasurementSource Source { get; init; }

		public TestStandScopeMeasurementSource? OtherSourceName { get; init; }

		/// <summary>
		/// The single-source form chains to the two-source constructor and passes no other source.
		/// </summary>
		public TestStandScopeMeasurement(string name, TestStandScopeMeasurementSource source) : this(name, source, null)
		{
		}

		public TestStandScopeMeasurement(string name, TestStandScopeMeasurementSource source,
			TestStandScopeMeasurementSource? otherSourceName)
		{
			Name = name;
			Source = source;
			OtherSourceName = otherSourceName;
		}

		public IConfigurationType ToConfiguration()
		{
			var subElements = new List<IConfigurationElement>
			{
				new ConfigurationElement(nameof(Name), new ConfigurationSingleValue(Name)),
				new ConfigurationElement(nameof(Source), Source.ToConfiguration())
			};

			// The "OtherSource" element is appended only when a second source exists. A
			// single-source measurement therefore yields a two-element container, and a two-source
			// measurement yields three.
			if (OtherSourceName is not null)
				subElements.Add(new ConfigurationElement("OtherSource", OtherSourceName.ToConfiguration()));

			return new ConfigurationContainerValue(subElements);
		}
	}
}
