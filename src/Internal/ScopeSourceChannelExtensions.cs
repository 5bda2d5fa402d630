using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal static class ScopeSourceChannelExtensions
    {
        /// <summary>
        /// A filtered-out other channel is always incompatible.
        /// </summary>
        public static bool IsOtherSourceSiteCompatible(this IScopeChannel source, ITimeDomainChannel otherSource)
        {
            if (!otherSource.MatchesUserFilter)
            {
                return false;
            }

            var sourceSites = GetMappedSites(source);
            var otherSourceSites = GetMappedSites(otherSource);

            // other source is compatible if it is mapped to the same sites as the source
            // or if it is mapped to all sites, regardless of whether this source is or not.

            return sourceSites.Intersect(otherSourceSites).Any()    // Mapped to the same sites as the source.
                || sourceSites.First() == IDigitalSource.AllMappedSitesPseudoSite // Source is mapped to all sites (doesn't matter if otherSource is).
                || otherSourceSites.First() == IChannel.FunctionGeneratorMappedSitePseudoSite   // other source is mapped to all sites.  Assume FG site.
                || (sourceSites.First() == IChannel.FunctionGeneratorMappedSitePseudoSite
                && otherSourceSites.First() != IDigitalSource.AllMappedSitesPseudoSite);    //  not the exception exception where all sites is enabled.
        }

        /// <summary>
        /// For a math channel, this yields its non-null source channels; any other channel yields
        /// itself.
        /// </summary>
        private static IEnumerable<IChannel> GetUnderlyingChannels(IChannel channel)
        {
            if (channel is MathChannel mathChannel)
            {
                if (mathChannel.SourceAChannel != null)
                {
                    yield return mathChannel.SourceAChannel;
                }

                if (mathChannel.SourceBChannel != null)
                {
                    yield return mathChannel.SourceBChannel;
                }
            }
            else
            {
                yield return channel;
            }
        }

        /// <summary>
        /// A channel with no mapped connections counts as mapped to all sites.
        /// </summary>
        private static IEnumerable<int> GetMappedSites(IChannel channel)
        {
            IEnumerable<int> GetMappedSiteForChannel(IChannel i)
            {
                var s = i.PinSiteConfiguration.MappedConnections.Keys;
                return s.Any() ? s : IDigitalSource.AllMappedSitesPseudoSite.ToEnumerable();
            }

            IEnumerable<int> sites = null;

            // channel is probably a time domain channel, but could be a math channel which has to be handled differently
            foreach (var c in GetUnderlyingChannels(channel))
            {
                if (sites is null)
                {
                    // initialization
                    sites = GetMappedSiteForChannel(c);
                }
                else
                {
                    // if two channels are used in the same math channel, the site list must be an intersection set
                    sites = sites.Intersect(GetMappedSiteForChannel(c)).ToList();
                }
            }

            // A math channel with no sources, or sources with no shared sites, falls back to all
            // sites; this also keeps the First() calls in the caller from throwing on an empty
            // list.
            return sites != null && sites.Any() ? sites : IDigitalSource.AllMappedSitesPseudoSite.ToEnumerable();
        }
    }
}
