// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace.
using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>Converts a model value to the value a driver or library takes.</summary>
    public interface IDriverValueConverter<TModel, TDriver>
    {
        TDriver ConvertValueToDriver(TModel value);
    }

    public static class DriverValueConverterFactory
    {
        public static IDriverValueConverter<TModel, TDriver> Create<TModel, TDriver>(IDictionary<TModel, TDriver> map)
        {
            return new DictionaryDriverValueConverter<TModel, TDriver>(map);
        }

        private sealed class DictionaryDriverValueConverter<TModel, TDriver> : IDriverValueConverter<TModel, TDriver>
        {
            private readonly IDictionary<TModel, TDriver> _map;

            public DictionaryDriverValueConverter(IDictionary<TModel, TDriver> map)
            {
                _map = map;
            }

            public TDriver ConvertValueToDriver(TModel value)
            {
                if (!_map.TryGetValue(value, out var driverValue))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "The value has no driver equivalent.");
                }

                return driverValue;
            }
        }
    }
}
