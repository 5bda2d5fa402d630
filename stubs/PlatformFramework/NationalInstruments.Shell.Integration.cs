// Stand-in for the host framework's NationalInstruments.Shell namespace: a channel's pin and site configuration.
using System.Collections.Generic;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;

namespace NationalInstruments.Shell
{
    /// <summary>The pin and site of a channel under the pin map, and the site the user filters on.</summary>
    public interface IPinSiteConfiguration
    {
        /// <summary>The site chosen in the host's site filter (-1: all sites).</summary>
        IIntegerAttribute ChosenSite { get; }

        IBooleanAttribute IsPinSelected { get; }

        IStringAttribute Pin { get; }

        IIntegerAttribute Site { get; }

        /// <summary>Pin and site as one name; the channel's source when no pin is mapped.</summary>
        string PinSiteName { get; }

        /// <summary>The connections of this channel by site.</summary>
        IReadOnlyDictionary<int, IConnection> MappedConnections { get; }

        bool MappedToCurrentlySelectedSite { get; }

        IEnumerable<IAttribute> GetAttributesCausingLayoutChange();
    }
}
