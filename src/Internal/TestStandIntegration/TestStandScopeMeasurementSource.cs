/*
 * Identifies a measurement source by an ordered list of names and a type string, and writes it as
 * a configuration container in which the names form a collection. Equality is overridden: two
 * instances match when their types are ordinally equal and their name lists hold the same strings
 * in the same order. The hash combines only the first name with the type.
 */
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration
{
    internal record TestStandScopeMeasurementSource : IEquatable<TestStandScopeMeasurementSource>
    {
        #region Public Members

        public TestStandScopeMeasurementSource(string name, string type)
        : this(name.ToEnumerable(), type)
        { }

        public TestStandScopeMeasurementSource(IEnumerable<string> names, string type)
        {
            // ToList enumerates a lazy sequence once here, so later changes to the source sequence
            // do not affect Names.
            Names = names.ToList();
            Type = type;
        }

        public IConfigurationType ToConfiguration() =>
            new ConfigurationContainerValue(
                new ConfigurationElement(
                    nameof(Names),
                    new ConfigurationCollectionValue(Names.Select(name => new ConfigurationSingleValue(name)))
                ),
                new ConfigurationElement(
                    nameof(Type),
                    new ConfigurationSingleValue(Type))
            );
        #endregion

        #region Annotated Code

        public virtual bool Equals(TestStandScopeMeasurementSource other)
        {
            if (other == null)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, so the types "Ch0" and "ch0" count as
            // different.
            if (string.CompareOrdinal(this.Type, other.Type) != 0)
            {
                return false;
            }

            // Order matters: the names ["A","B"] and ["B","A"] are not equal.
            return Names.SequenceEqual(other.Names);
        }

        public override int GetHashCode()
        {
            // Equal instances share their first name and type, so the hash agrees with Equals;
            // with empty Names, First throws InvalidOperationException.
            return HashCodeHelper.CombineHashCodes(this.Names.First().GetHashCode(), this.Type.GetHashCode());
        }
        #endregion

        #region Properties/Fields
        public IReadOnlyList<string> Names { get; init; }
        public string Type { get; init; }
        #endregion
    }
}
