/*
 * Captures a math channel's alias, operation, vertical position and scale, together with two
 * source descriptors supplied by the caller, and serializes them as a container of six named
 * elements for TestStand. The operation enum is translated to its TestStand name at construction,
 * so an unknown operation fails there rather than in ToConfiguration.
 */
using NationalInstruments.InstrumentFramework.TestStandIntegration;

using System;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration
{
	internal record TestStandScopeMathChannel
	{
		public string Name { get; init; }

		public TestStandScopeMeasurementSource SourceA { get; init; }

		public TestStandScopeMeasurementSource SourceB { get; init; }

		public string Operation { get; init; }

		public double VerticalPosition { get; init; }

		public double VoltsPerDivision { get; init; }

		/// <summary>
		/// sourceA and sourceB are stored as given. ToConfiguration calls ToConfiguration on both,
		/// so a null source only throws when the record is serialized.
		/// </summary>
		public TestStandScopeMathChannel(MathChannel mathChannel, TestStandScopeMeasurementSource sourceA,
			TestStandScopeMeasurementSource sourceB)
		{
			Name = mathChannel.Alias.CurrentValue;
			SourceA = sourceA;
			SourceB = sourceB;
			Operation = ToTestStandString(mathChannel.Operation.CurrentValue);
			VerticalPosition = mathChannel.VerticalPosition.CurrentValue;
			VoltsPerDivision = mathChannel.YUnitsPerDiv.CurrentValue;
		}

		public IConfigurationType ToConfiguration() =>
			new ConfigurationContainerValue(
				new ConfigurationElement("Name", new ConfigurationSingleValue(Name)),
				new ConfigurationElement("SourceA", SourceA.ToConfiguration()),
				new ConfigurationElement("SourceB", SourceB.ToConfiguration()),
				new ConfigurationElement("Operation", new ConfigurationSingleValue(Operation)),
				new ConfigurationElement("VerticalPosition", new ConfigurationSingleValue(VerticalPosition)),
				new ConfigurationElement("VoltsPerDivision", new ConfigurationSingleValue(VoltsPerDivision))
			);

		/// <summary>
		/// The TestStand names differ from the enum members: Add becomes "Addition", AddOverTwo
		/// becomes "AdditionOverTwo", and so on for the other operations.
		/// </summary>
		private static string ToTestStandString(MathOperation mathOperation) => mathOperation switch
		{
			MathOperation.Add => "Addition",
			MathOperation.AddOverTwo => "AdditionOverTwo",
			MathOperation.Divide => "Division",
			MathOperation.Multiply => "Multiplication",
			MathOperation.Subtract => "Subtraction",
			MathOperation.SubtractOverTwo => "SubtractionOverTwo",
			_ => throw new ArgumentException($"Unknown MathOperation: {mathOperation}")
		};
	}
}
