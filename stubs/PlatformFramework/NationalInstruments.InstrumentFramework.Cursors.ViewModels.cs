// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Cursors namespace (collection and view-model
// part): the two time-domain cursors (time, value and channel of each), their factory and their view models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Cursors
{
    /// <summary>What a cursor collection is told about the acquisition.</summary>
    public interface ICursorCollection
    {
        void OnChannelsQueried();

        void OnNewFetchCompleted();
    }

    /// <summary>The cursors of a time-domain graph.</summary>
    public interface ITimeDomainCursorCollection : IConfigurationExchange
    {
        IEnumerable<IAttribute> CollectSynchronizedAttributes();

        void ConfigureDefaults();

        void OnChannelsAdded(IEnumerable<IChannel> channels);

        void OnChannelsRemoved(IEnumerable<IChannel> channels);

        void Update(TimingInformation timingInformation);
    }

    public static class CursorCollectionFactory
    {
        /// <summary>Two cursors, each placed on a channel the predicate accepts.</summary>
        public static ITimeDomainCursorCollection CreateTimeDomainCursorCollection(ISet<Mode> modes, Units valueUnits, Func<IChannel, bool> isChannelSelectable)
        {
            return new TimeDomainCursorCollection(modes, valueUnits, isChannelSelectable);
        }
    }

    /// <summary>One cursor: a time (X, seconds), a value (Y, in the value units) and the channel it is placed on.</summary>
    internal sealed class TimeDomainCursor : IConfigurationExchange
    {
        internal TimeDomainCursor(string name, Units valueUnits)
        {
            Name = name;
            X = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Cursors." + name + ".X"),
                UnitsFactory.CreateMetricUnits(Units.Seconds),
                double.NegativeInfinity,
                double.PositiveInfinity,
                0d);
            Y = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Cursors." + name + ".Y"),
                UnitsFactory.CreateMetricUnits(valueUnits),
                double.NegativeInfinity,
                double.PositiveInfinity,
                0d);
            Source = AttributeFactory.CreateStringAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Cursors." + name + ".Source"),
                string.Empty);
        }

        public string Name { get; }

        public IDoubleAttribute X { get; }

        public IDoubleAttribute Y { get; }

        public IStringAttribute Source { get; }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeConfiguration(container, "X", X, export);
            lexicon.ExchangeConfiguration(container, "Y", Y, export);
            lexicon.ExchangeConfiguration(container, "Source", Source, export);
        }
    }

    /// <summary>
    /// The two cursors of a time-domain graph. Each cursor stays on a selectable channel: one added while a cursor
    /// has none takes it, and a cursor whose channel goes moves to the first selectable channel left.
    /// </summary>
    internal sealed class TimeDomainCursorCollection : ITimeDomainCursorCollection, ICursorCollection
    {
        private const double DefaultOffsetInDivisions = 2d;
        private readonly Func<IChannel, bool> _isChannelSelectable;
        private readonly List<IChannel> _channels = new List<IChannel>();

        internal TimeDomainCursorCollection(ISet<Mode> modes, Units valueUnits, Func<IChannel, bool> isChannelSelectable)
        {
            Modes = new HashSet<Mode>(modes ?? Enumerable.Empty<Mode>());
            _isChannelSelectable = isChannelSelectable ?? (channel => true);
            CursorsEnabled = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("Cursors.Enabled"),
                false);
            CursorOne = new TimeDomainCursor("Cursor1", valueUnits);
            CursorTwo = new TimeDomainCursor("Cursor2", valueUnits);
        }

        public ISet<Mode> Modes { get; }

        public IBooleanAttribute CursorsEnabled { get; }

        public TimeDomainCursor CursorOne { get; }

        public TimeDomainCursor CursorTwo { get; }

        /// <summary>Seconds per horizontal division of the graph (from the last timing update).</summary>
        public double TimePerDivision { get; private set; } = 1d;

        /// <summary>Time at the middle of the graph (from the last timing update).</summary>
        public double CenterTime { get; private set; }

        /// <summary>Number of fetches completed since creation; the cursor readouts refer to the latest.</summary>
        public int FetchCount { get; private set; }

        public IEnumerable<IChannel> SelectableChannels => _channels.Where(_isChannelSelectable).ToList();

        public IEnumerable<TimeDomainCursor> Cursors => new[] { CursorOne, CursorTwo };

        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return new IAttribute[] { CursorsEnabled, CursorOne.X, CursorOne.Y, CursorOne.Source, CursorTwo.X, CursorTwo.Y, CursorTwo.Source };
        }

        /// <summary>Cursors off, two divisions left and right of the middle, on the first selectable channel.</summary>
        public void ConfigureDefaults()
        {
            CursorsEnabled.CurrentValue = false;
            CursorOne.X.CurrentValue = CenterTime - (DefaultOffsetInDivisions * TimePerDivision);
            CursorTwo.X.CurrentValue = CenterTime + (DefaultOffsetInDivisions * TimePerDivision);
            CursorOne.Y.CurrentValue = 0d;
            CursorTwo.Y.CurrentValue = 0d;
            string first = SelectableChannels.FirstOrDefault()?.Name.CurrentValue ?? string.Empty;
            CursorOne.Source.CurrentValue = first;
            CursorTwo.Source.CurrentValue = first;
        }

        public void OnChannelsAdded(IEnumerable<IChannel> channels)
        {
            foreach (IChannel channel in channels ?? Enumerable.Empty<IChannel>())
            {
                if (!_channels.Contains(channel))
                {
                    _channels.Add(channel);
                }
            }

            KeepCursorsOnChannels();
        }

        public void OnChannelsRemoved(IEnumerable<IChannel> channels)
        {
            foreach (IChannel channel in channels ?? Enumerable.Empty<IChannel>())
            {
                _channels.Remove(channel);
            }

            KeepCursorsOnChannels();
        }

        public void Update(TimingInformation timingInformation)
        {
            if (timingInformation == null)
            {
                return;
            }

            if (timingInformation.TimePerDivision > 0)
            {
                TimePerDivision = timingInformation.TimePerDivision;
            }

            CenterTime = timingInformation.CenterTime;
        }

        public void OnChannelsQueried()
        {
            KeepCursorsOnChannels();
        }

        public void OnNewFetchCompleted()
        {
            FetchCount++;
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeConfiguration(container, "Enabled", CursorsEnabled, export);
            lexicon.ExchangeConfiguration(container, CursorOne.Name, CursorOne, export);
            lexicon.ExchangeConfiguration(container, CursorTwo.Name, CursorTwo, export);
        }

        private void KeepCursorsOnChannels()
        {
            List<string> names = SelectableChannels.Select(channel => channel.Name.CurrentValue).ToList();
            foreach (TimeDomainCursor cursor in Cursors)
            {
                if (!names.Contains(cursor.Source.CurrentValue))
                {
                    cursor.Source.CurrentValue = names.FirstOrDefault() ?? string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// A cursor on the graph: its time readout and two handles, one along the time axis (position = time / time per
    /// division) and one along the value axis (position = value).
    /// </summary>
    public class CursorViewModel : BaseViewModel
    {
        internal CursorViewModel(IInstrumentViewModel instrumentViewModel, TimeDomainCursorCollection collection, TimeDomainCursor cursor, string label)
        {
            Cursor = cursor;
            Label = label;
            XValue = cursor.X.CreateReadOnlyDoubleViewModelAttribute(instrumentViewModel.Instrument, null, "X");
            HorizontalHandle = new HandleViewModel(
                instrumentViewModel,
                cursor.X,
                () => 0d,
                time => time / collection.TimePerDivision,
                position => position * collection.TimePerDivision)
            {
                Text = label,
            };
            VerticalHandle = new HandleViewModel(instrumentViewModel, cursor.Y, () => 0d, value => value, position => position)
            {
                Text = label,
            };
        }

        internal TimeDomainCursor Cursor { get; }

        public string Label { get; }

        public IDoubleViewModelAttribute XValue { get; }

        public HandleViewModel HorizontalHandle { get; }

        public HandleViewModel VerticalHandle { get; }
    }

    /// <summary>The cursors of the time-domain graph and their "place cursor" context menu entries.</summary>
    public class CursorCollectionViewModel : BaseViewModel
    {
        private readonly IInstrumentViewModel _instrumentViewModel;
        private readonly TimeDomainCursorCollection _collection;
        private readonly Action<CursorViewModel, string, CreateContextMenuRoutedEventArgs> _placeCursorHandler;

        public CursorCollectionViewModel(
            IInstrumentViewModel instrumentViewModel,
            ITimeDomainCursorCollection cursorCollection,
            Action<CursorViewModel, string, CreateContextMenuRoutedEventArgs> placeCursorHandler)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            _instrumentViewModel = instrumentViewModel;
            _collection = cursorCollection as TimeDomainCursorCollection
                ?? throw new ArgumentException("The cursor collection must come from CursorCollectionFactory.", nameof(cursorCollection));
            _placeCursorHandler = placeCursorHandler;
            CursorOne = new CursorViewModel(instrumentViewModel, _collection, _collection.CursorOne, "1");
            CursorTwo = new CursorViewModel(instrumentViewModel, _collection, _collection.CursorTwo, "2");
        }

        public CursorViewModel CursorOne { get; }

        public CursorViewModel CursorTwo { get; }

        /// <summary>
        /// Adds "Place Cursor 1 / 2" entries; with several selectable channels each is a group with one entry per
        /// channel, else one entry placing the cursor on the only channel.
        /// </summary>
        public void BuildPlaceCursorCommands(IMenuBuilder menuBuilder, CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs, int selectableChannelCount, IEnumerable<IChannel> channels)
        {
            List<string> channelNames = (channels ?? Enumerable.Empty<IChannel>())
                .Where(channel => channel.Enabled.CurrentValue && channel.MatchesUserFilter)
                .Select(channel => channel.Name.CurrentValue)
                .ToList();
            if (channelNames.Count == 0)
            {
                return;
            }

            double weight = 0.15;
            foreach (CursorViewModel cursor in new[] { CursorOne, CursorTwo })
            {
                string header = "Place Cursor " + cursor.Label;
                if (selectableChannelCount > 1 && channelNames.Count > 1)
                {
                    using (menuBuilder.AddMenuGroup(MenuItemFactory.CreateMenuItem(header, weight)))
                    {
                        foreach (string channelName in channelNames)
                        {
                            menuBuilder.AddMenu(MenuItemFactory.CreateMenuItem(CreatePlaceCommand(cursor, channelName, contextMenuRoutedEventArgs), channelName, weight));
                        }
                    }
                }
                else
                {
                    menuBuilder.AddMenu(MenuItemFactory.CreateMenuItem(CreatePlaceCommand(cursor, channelNames[0], contextMenuRoutedEventArgs), header, weight));
                }

                weight += 0.01;
            }
        }

        /// <summary>Places the cursor at the given handle positions on the channel and turns the cursors on.</summary>
        public void PlaceCursors(CursorViewModel cursorViewModel, double horizontalPosition, double verticalPosition, string channelName)
        {
            Verifier.VerifyArgumentIsNotNull(cursorViewModel, nameof(cursorViewModel));
            double time = horizontalPosition * _collection.TimePerDivision;
            Action place = () =>
            {
                cursorViewModel.Cursor.X.CurrentValue = time;
                cursorViewModel.Cursor.Y.CurrentValue = verticalPosition;
                cursorViewModel.Cursor.Source.CurrentValue = channelName ?? string.Empty;
                _collection.CursorsEnabled.CurrentValue = true;
            };
            IInstrument instrument = _instrumentViewModel.Instrument;
            if (instrument == null)
            {
                place();
            }
            else
            {
                instrument.UpdateHardwareWithAction(new UpdateAction(place));
            }
        }

        /// <summary>Where the right click was, as fractions (0..1) of the clicked element's width and height.</summary>
        public (double, double) PointOfRightClickAsPercentagesRelativeToSourceVisual(CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs)
        {
            if (contextMenuRoutedEventArgs?.OriginalSource is FrameworkElement element && element.ActualWidth > 0 && element.ActualHeight > 0)
            {
                Point point = Mouse.GetPosition(element);
                return (point.X / element.ActualWidth, point.Y / element.ActualHeight);
            }

            return (0.5, 0.5);
        }

        private RelayCommand CreatePlaceCommand(CursorViewModel cursor, string channelName, CreateContextMenuRoutedEventArgs args)
        {
            return new RelayCommand(_ => _placeCursorHandler?.Invoke(cursor, channelName, args));
        }
    }
}
