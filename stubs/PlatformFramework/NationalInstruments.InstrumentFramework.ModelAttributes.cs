// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace: model attributes (values with name, validation, coercion, availability and change notification), their factory and batched setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.InstrumentFramework.Conditions.Internal;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework
{
    public enum AttributeAccessBehavior
    {
        AlwaysReadWrite,
        AlwaysReadOnly,
        MonitorModeReadOnly,
        InactiveSessionReadOnly
    }

    /// <summary>Identifies an attribute for help and, by default, names it.</summary>
    public sealed class HelpSource
    {
        public HelpSource(string identifier)
            : this(null, identifier)
        {
        }

        public HelpSource(object owner, string identifier)
        {
            Owner = owner;
            Identifier = identifier ?? string.Empty;
        }

        public object Owner { get; }

        public string Identifier { get; }

        public override string ToString() => Identifier;
    }

    public sealed class AttributeValueChangedEventArgs : EventArgs
    {
        public AttributeValueChangedEventArgs(IAttribute attribute, object oldValue, object newValue, bool isUserAction)
        {
            Attribute = attribute;
            OldValue = oldValue;
            NewValue = newValue;
            IsUserAction = isUserAction;
        }

        public IAttribute Attribute { get; }

        public object OldValue { get; }

        public object NewValue { get; }

        /// <summary>True when the value came through an update action or a setter flagged as a user action.</summary>
        public bool IsUserAction { get; }
    }

    /// <summary>
    /// A value of the instrument's model. <see cref="Name"/> is given at creation (the help identifier, e.g.
    /// "Scope.Channel.VerticalRange") and may be replaced by its owner; <see cref="ValueChanged"/> is raised after each change
    /// (once per attribute at the end of an <see cref="AttributeChangeScope"/> or <see cref="BatchedAttributeSetter"/>).
    /// </summary>
    public interface IAttribute
    {
        string Name { get; set; }

        HelpSource HelpSource { get; }

        AttributeAccessBehavior AccessBehavior { get; }

        UpdateBehavior UpdateBehavior { get; }

        Type ValueType { get; }

        /// <summary>The current value, untyped (a boxed value of <see cref="ValueType"/>); setting it validates and coerces as the typed setter does.</summary>
        object Value { get; set; }

        string CurrentValueAsString { get; }

        bool Available { get; }

        /// <summary>Read-only for the user (view models and host commands); the owner's code may still set it.</summary>
        bool IsReadOnly { get; }

        IReadOnlyCollection<AttributeAccessModifier> AccessModifiers { get; }

        event EventHandler<AttributeValueChangedEventArgs> ValueChanged;

        /// <summary>Parses text (a number with optional SI prefix and unit, a choice's display text, true/false/on/off) and sets the value.</summary>
        void SetValueFromString(string text);

        void MarkAvailable();

        void MarkNotAvailable();

        void MarkReadOnly();

        /// <summary>Drops a read-only mark so that access follows <see cref="AccessBehavior"/> again.</summary>
        void UpdateReadWriteAccess();

        /// <summary>Reports a change without a new value.</summary>
        void MarkDirty();

        void AddAccessModifier(AttributeAccessModifier accessModifier);

        void RemoveAccessModifier(AttributeAccessModifier accessModifier);
    }

    public interface IBooleanAttribute : IAttribute
    {
        bool CurrentValue { get; set; }

        string EnabledString { get; }

        string DisabledString { get; }

        bool Equals(IBooleanAttribute other);

        IBooleanAttribute Duplicate();

        UpdateAction CreateUpdateAction(bool value);

        IBooleanViewModelAttribute CreateBooleanViewModelAttribute(IAttributeUpdateStrategy attributeUpdater);

        IBooleanViewModelAttribute CreateBooleanViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, BooleanControlType controlType = BooleanControlType.CheckBox);

        IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater);

        IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, EnumControlType controlType = EnumControlType.ComboBox);

        IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, EnumControlType controlType, EnumViewModelAttributeStrategyForBooleanAttribute strategy);
    }

    public interface IDoubleAttribute : IAttribute, IDoubleViewModelAttributeFactory
    {
        double CurrentValue { get; set; }

        double Minimum { get; }

        double Maximum { get; }

        double Interval { get; set; }

        /// <summary>Whether values outside the range are clamped (coercible) rather than refused.</summary>
        bool IsCoercible { get; }

        MetricUnits Units { get; }

        DoubleValueFormatter Formatter { get; }

        string FormattedValueWithUnits { get; }

        IDoubleAttribute Duplicate();

        /// <summary>Clamps the value into the range and sets it.</summary>
        void CoerceAndUpdateValue(double value);

        void UpdateRange(double minimum, double maximum, MetricUnits units);

        /// <summary>Sets the range, then the value (clamped into the new range).</summary>
        void UpdateRangeAndValue(double value, double minimum, double maximum, MetricUnits units);

        void UpdateIntervalBasedOnCurrentValue();

        UpdateAction CreateUpdateAction(double value);

        IDoubleViewModelAttribute CreateDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, NumericTextBoxInteractionModes interactionModes = default);

        IDoubleViewModelAttribute CreateReadOnlyDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label);

        IDoubleViewModelAttribute CreateCoercibleDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, NumericTextBoxInteractionModes interactionModes, ViewModelAttributeOptions options, Func<double, double> coerceValue);
    }

    public interface IIntegerAttribute : IAttribute, IIntegerViewModelAttributeFactory
    {
        long CurrentValue { get; set; }

        long Minimum { get; }

        long Maximum { get; }

        long Interval { get; set; }

        MetricUnits Units { get; }

        string FormattedValueWithUnits { get; }

        IIntegerAttribute Duplicate();

        void UpdateRange(long minimum, long maximum);

        void UpdateIntervalBasedOnCurrentValue();

        UpdateAction CreateUpdateAction(long value);

        IIntegerViewModelAttribute CreateIntegerViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label);

        IIntegerViewModelAttribute CreateReadOnlyIntegerViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label);
    }

    public interface IStringAttribute : IAttribute
    {
        string CurrentValue { get; set; }

        IStringAttribute Duplicate();

        UpdateAction CreateUpdateAction(string value);

        IStringViewModelAttribute CreateStringViewModelAttribute(IAttributeUpdateStrategy attributeUpdater);

        /// <param name="canEdit">Whether the user may change the value here (e.g. whether a channel's alias can be applied).</param>
        IStringViewModelAttribute CreateStringViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label = "", bool canEdit = true, StringControlType controlType = StringControlType.TextBox);

        IStringViewModelAttribute CreateReadOnlyStringViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, StringControlType controlType = StringControlType.Label, ViewModelAttributeOptions options = ViewModelAttributeOptions.None);

        /// <summary>A read-only view of a color string (the value), labelled with <paramref name="text"/>.</summary>
        IStringViewModelAttribute CreateReadOnlyColorViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, string text, bool isTier3, bool isCommandContext);
    }

    /// <summary>An attribute whose value is one of a set of supported values, each with display information.</summary>
    public interface IEnumAttribute<T> : IAttribute
    {
        T CurrentValue { get; set; }

        IDictionary<T, IEnumValueInformation> SupportedEnumValueInformationPairs { get; }

        IEnumAttribute<T> Duplicate();

        /// <summary>Replaces the supported values; a current value no longer supported falls back to the first enabled one.</summary>
        void UpdateSupportedEnumValueInformationPairs(IDictionary<T, IEnumValueInformation> supportedPairs);

        void UpdateSupportedEnumValueInformationPairsAndValue(IDictionary<T, IEnumValueInformation> supportedPairs, T value);

        void UpdateSupportedEnumValuePairsAndValue(IDictionary<T, string> supportedPairs, T value);

        UpdateAction CreateUpdateAction(T value);

        IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater);

        IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, EnumControlType controlType = EnumControlType.ComboBox, ViewModelAttributeOptions options = ViewModelAttributeOptions.None);

        IEnumViewModelAttribute CreateReadOnlyEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label);
    }

    public interface IRelativeWaveformAttribute<T> : IAttribute
    {
        RelativeWaveform<T> CurrentValue { get; }

        /// <summary>The acquisition mode the data was taken with.</summary>
        AcquisitionMode AcquisitionMode { get; }
    }

    /// <summary>A waveform of doubles relative to the trigger, with optional running average.</summary>
    public interface IDoubleRelativeWaveformAttribute : IRelativeWaveformAttribute<double>
    {
        bool IsAveraged { get; }

        IDoubleRelativeWaveformAttribute Duplicate();

        /// <param name="startTime">Time of the first sample relative to the trigger, in seconds.</param>
        /// <param name="timeOffset">Offset added to the relative times when shown.</param>
        void UpdateWaveform(double startTime, double timeOffset, double sampleInterval, AcquisitionMode acquisitionMode, double[] data);

        void UpdateTimeOffset(double timeOffset);

        void ClearWaveform();

        int GetIndexAtTimeInSeconds(double secondsSinceTriggerPosition);

        /// <summary>Folds the current data into the running average over at most <paramref name="averagingCount"/> waveforms; <paramref name="skew"/> is the offset in samples of the current data relative to the average.</summary>
        void Average(int averagingCount, int skew);

        void ResetAverage();
    }

    /// <summary>Samples with a start time relative to the trigger and a sample interval.</summary>
    public class RelativeWaveform<T>
    {
        private readonly T[] _data;
        private Spectrum<T> _graphable;

        public RelativeWaveform(T[] data, double startTime, double sampleInterval, double timeOffset)
        {
            _data = data ?? Array.Empty<T>();
            StartTime = startTime;
            SampleInterval = sampleInterval;
            TimeOffset = timeOffset;
        }

        /// <summary>Samples carried by a spectrum: its start is the start time, its increment the sample interval.</summary>
        public RelativeWaveform(Spectrum<T> data, double timeOffset)
            : this(data.GetData(), data.StartFrequency, data.FrequencyIncrement, timeOffset)
        {
        }

        public static RelativeWaveform<T> Empty { get; } = new RelativeWaveform<T>(Array.Empty<T>(), 0, 0, 0);

        public int SampleCount => _data.Length;

        public double StartTime { get; }

        public double SampleInterval { get; }

        public double TimeOffset { get; }

        public double StartTimeWithOffset => StartTime + TimeOffset;

        public double Duration => SampleCount * SampleInterval;

        /// <summary>A copy of the samples.</summary>
        public T[] GetData() => (T[])_data.Clone();

        /// <summary>The samples; the held array itself unless <paramref name="copy"/> is set.</summary>
        public T[] GetBuffer(bool copy) => copy ? (T[])_data.Clone() : _data;

        /// <summary>The samples as a spectrum whose x axis is the time (start with offset, sample interval), as graphs take them.</summary>
        public Spectrum<T> GraphableWaveform
        {
            get
            {
                if (_graphable == null)
                {
                    var graphable = Spectrum<T>.FromArray1D(_data);
                    graphable.StartFrequency = StartTimeWithOffset;
                    graphable.FrequencyIncrement = SampleInterval;
                    _graphable = graphable;
                }

                return _graphable;
            }
        }

        public RelativeWaveform<T> WithTimeOffset(double timeOffset) => new RelativeWaveform<T>(_data, StartTime, SampleInterval, timeOffset);
    }

    public interface IRange
    {
        double Minimum { get; }

        double Maximum { get; }

        MetricUnits Units { get; }

        double GetMin();

        double GetMax();

        double GetSpan();

        double GetMidpoint();

        bool IsInsideRange(double value);

        double CoerceWithinRange(double value);

        /// <summary>0 at the minimum, 1 at the maximum.</summary>
        double GetFractionAcrossRange(double value);

        double GetRangeValueAtFraction(double fraction);
    }

    public interface IProvideAttributesCausingPersistenceClear
    {
        IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear();
    }

    public interface IProvideAttributesCausingAveragingReset
    {
        IEnumerable<IAttribute> CollectAttributesCausingAveragingReset();
    }

    /// <summary>A name and a formatted value, as exported to the test sequencer.</summary>
    public interface IAttributeDisplayInformation
    {
        string Name { get; }

        string Value { get; }

        /// <summary>The channel the value belongs to; empty for instrument-wide values.</summary>
        string ChannelName { get; }
    }

    public static class AttributeDisplayInformationFactory
    {
        public static IAttributeDisplayInformation CreateAttributeDisplayInformation<T>(T value, string displayName)
        {
            return new AttributeDisplayInformation(displayName, FormatValue(value), string.Empty);
        }

        public static IAttributeDisplayInformation CreateChannelAttributeDisplayInformation<T>(T value, string channelName, string displayName)
        {
            return new AttributeDisplayInformation(displayName, FormatValue(value), channelName ?? string.Empty);
        }

        private static string FormatValue<T>(T value)
        {
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? string.Empty;
        }

        private sealed class AttributeDisplayInformation : IAttributeDisplayInformation
        {
            public AttributeDisplayInformation(string name, string value, string channelName)
            {
                Name = name;
                Value = value;
                ChannelName = channelName;
            }

            public string Name { get; }

            public string Value { get; }

            public string ChannelName { get; }

            public override string ToString() => string.IsNullOrEmpty(ChannelName) ? $"{Name}: {Value}" : $"{ChannelName} {Name}: {Value}";
        }
    }

    /// <summary>
    /// Groups attribute changes on the current thread: while a scope is open, <see cref="IAttribute.ValueChanged"/> is held back
    /// and raised once per changed attribute when the outermost scope ends. <see cref="ChangedAttributes"/> lists what changed inside the scope.
    /// </summary>
    public sealed class AttributeChangeScope : IDisposable
    {
        [ThreadStatic]
        private static List<AttributeChangeScope> _openScopes;

        private readonly List<IAttribute> _changedAttributes = new List<IAttribute>();
        private readonly Dictionary<IAttribute, PendingChange> _pending;
        private bool _disposed;

        private AttributeChangeScope(bool outermost)
        {
            _pending = outermost ? new Dictionary<IAttribute, PendingChange>() : null;
        }

        public static bool IsActive => _openScopes != null && _openScopes.Count > 0;

        public IReadOnlyList<IAttribute> ChangedAttributes => _changedAttributes;

        public static AttributeChangeScope Begin()
        {
            _openScopes ??= new List<AttributeChangeScope>();
            var scope = new AttributeChangeScope(_openScopes.Count == 0);
            _openScopes.Add(scope);
            return scope;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _openScopes.Remove(this);
            if (_pending != null)
            {
                foreach (var attribute in _changedAttributes)
                {
                    if (_pending.TryGetValue(attribute, out var change))
                    {
                        change.Raise(new AttributeValueChangedEventArgs(attribute, change.OldValue, attribute.Value, change.IsUserAction));
                    }
                }
            }
        }

        /// <summary>Records a change; returns false when no scope is open (the caller raises the event itself).</summary>
        internal static bool TryDefer(IAttribute attribute, object oldValue, bool isUserAction, Action<AttributeValueChangedEventArgs> raise)
        {
            if (!IsActive)
            {
                return false;
            }

            foreach (var scope in _openScopes)
            {
                if (!scope._changedAttributes.Contains(attribute))
                {
                    scope._changedAttributes.Add(attribute);
                }
            }

            var outermost = _openScopes[0];
            if (outermost._pending.TryGetValue(attribute, out var existing))
            {
                existing.IsUserAction |= isUserAction;
            }
            else
            {
                outermost._pending.Add(attribute, new PendingChange { OldValue = oldValue, IsUserAction = isUserAction, Raise = raise });
            }

            return true;
        }

        private sealed class PendingChange
        {
            public object OldValue;
            public bool IsUserAction;
            public Action<AttributeValueChangedEventArgs> Raise;
        }
    }

    /// <summary>
    /// Collects attribute values and actions (typically read back from a device) and applies them in order when disposed
    /// (or on <see cref="Apply"/>); each changed attribute then raises one <see cref="IAttribute.ValueChanged"/>.
    /// </summary>
    public sealed class BatchedAttributeSetter : IDisposable
    {
        private readonly List<Operation> _operations = new List<Operation>();
        private readonly List<IAttribute> _changedAttributes = new List<IAttribute>();

        public BatchedAttributeSetter(BaseInstrumentMemento memento)
        {
            Memento = memento;
        }

        public BaseInstrumentMemento Memento { get; }

        public bool IsApplied { get; private set; }

        /// <summary>The attributes whose value changed when the batch was applied.</summary>
        public IReadOnlyList<IAttribute> ChangedAttributes => _changedAttributes;

        public void AddSetter(double value, IDoubleAttribute attribute, bool isUserAction = false, bool performChangeCheck = false, bool isItemDevicePresence = false)
        {
            Add(() => attribute.CurrentValue = value, attribute, isUserAction, performChangeCheck, () => attribute.CurrentValue.Equals(value));
        }

        public void AddSetter(long value, IIntegerAttribute attribute, bool isUserAction = false, bool performChangeCheck = false, bool isItemDevicePresence = false)
        {
            Add(() => attribute.CurrentValue = value, attribute, isUserAction, performChangeCheck, () => attribute.CurrentValue == value);
        }

        public void AddSetter(bool value, IBooleanAttribute attribute, bool isUserAction = false, bool performChangeCheck = false, bool isItemDevicePresence = false)
        {
            Add(() => attribute.CurrentValue = value, attribute, isUserAction, performChangeCheck, () => attribute.CurrentValue == value);
        }

        public void AddSetter(string value, IStringAttribute attribute, bool isUserAction = false, bool performChangeCheck = false, bool isItemDevicePresence = false)
        {
            Add(() => attribute.CurrentValue = value, attribute, isUserAction, performChangeCheck, () => attribute.CurrentValue == value);
        }

        public void AddSetter<T>(T value, IEnumAttribute<T> attribute, bool isUserAction = false, bool performChangeCheck = false, bool isItemDevicePresence = false)
        {
            Add(() => attribute.CurrentValue = value, attribute, isUserAction, performChangeCheck, () => EqualityComparer<T>.Default.Equals(attribute.CurrentValue, value));
        }

        public void AddAction(Action action, bool isUserAction = false, bool isItemDevicePresence = false)
        {
            Verifier.VerifyArgumentIsNotNull(action, nameof(action));
            _operations.Add(new Operation { Apply = action, IsUserAction = isUserAction });
        }

        public void Apply()
        {
            if (IsApplied)
            {
                return;
            }

            IsApplied = true;
            using (var scope = AttributeChangeScope.Begin())
            {
                foreach (var operation in _operations)
                {
                    if (operation.SkipWhenEqual != null && operation.SkipWhenEqual())
                    {
                        continue;
                    }

                    using (AttributeBase.UserActionScope(operation.IsUserAction))
                    {
                        operation.Apply();
                    }
                }

                _changedAttributes.AddRange(scope.ChangedAttributes);
            }
        }

        public void Dispose()
        {
            Apply();
        }

        private void Add(Action apply, IAttribute attribute, bool isUserAction, bool performChangeCheck, Func<bool> isEqual)
        {
            Verifier.VerifyArgumentIsNotNull(attribute, nameof(attribute));
            _operations.Add(new Operation { Apply = apply, IsUserAction = isUserAction, SkipWhenEqual = performChangeCheck ? isEqual : null });
        }

        private sealed class Operation
        {
            public Action Apply;
            public bool IsUserAction;
            public Func<bool> SkipWhenEqual;
        }
    }

    /// <summary>Creates the model attributes.</summary>
    public static class AttributeFactory
    {
        public static IBooleanAttribute CreateBooleanAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, bool initialValue, string enabledString = null, string disabledString = null)
        {
            return new BooleanAttributeModel(accessBehavior, updateBehavior, helpSource, initialValue, enabledString, disabledString);
        }

        public static IStringAttribute CreateStringAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, string initialValue)
        {
            return new StringAttributeModel(accessBehavior, updateBehavior, helpSource, initialValue);
        }

        /// <summary>A double attribute that refuses (throws for) values outside its range.</summary>
        public static IDoubleAttribute CreateDoubleAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, MetricUnits units, double minimum, double maximum, double initialValue, double interval = 0)
        {
            return new DoubleAttributeModel(accessBehavior, updateBehavior, helpSource, false, minimum, maximum, initialValue, interval, units, null, 0);
        }

        public static IDoubleAttribute CreateDoubleAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, double minimum, double maximum, double initialValue, DoubleValueFormatter formatter)
        {
            return new DoubleAttributeModel(accessBehavior, updateBehavior, helpSource, false, minimum, maximum, initialValue, 0, null, formatter, 0);
        }

        public static IDoubleAttribute CreateDoubleAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, double minimum, double maximum, double initialValue, double interval, DoubleValueFormatter formatter)
        {
            return new DoubleAttributeModel(accessBehavior, updateBehavior, helpSource, false, minimum, maximum, initialValue, interval, null, formatter, 0);
        }

        /// <summary>A double attribute that clamps values into its range.</summary>
        public static IDoubleAttribute CreateDoubleCoercibleAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, MetricUnits units, double minimum, double maximum, double initialValue, double interval = 0)
        {
            return new DoubleAttributeModel(accessBehavior, updateBehavior, helpSource, true, minimum, maximum, initialValue, interval, units, null, 0);
        }

        /// <param name="timeout">Seconds the host waits for further edits before updating (kept, not used here).</param>
        public static IDoubleAttribute CreateDoubleCoercibleAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, double minimum, double maximum, double initialValue, DoubleValueFormatter formatter, double timeout = 0)
        {
            return new DoubleAttributeModel(accessBehavior, updateBehavior, helpSource, true, minimum, maximum, initialValue, 0, null, formatter, timeout);
        }

        public static IDoubleAttribute CreateDoubleCoercibleAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, double minimum, double maximum, double initialValue, double interval, DoubleValueFormatter formatter)
        {
            return new DoubleAttributeModel(accessBehavior, updateBehavior, helpSource, true, minimum, maximum, initialValue, interval, null, formatter, 0);
        }

        public static IIntegerAttribute CreateIntegerAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, MetricUnits units, long minimum, long maximum, long initialValue, long interval = 1)
        {
            return new IntegerAttributeModel(accessBehavior, updateBehavior, helpSource, units, minimum, maximum, initialValue, interval);
        }

        public static IEnumAttribute<T> CreateEnumAttribute<T>(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, IDictionary<T, IEnumValueInformation> supportedPairs, T initialValue)
        {
            return new EnumAttributeModel<T>(accessBehavior, updateBehavior, helpSource, supportedPairs, initialValue);
        }

        public static IEnumAttribute<T> CreateEnumAttribute<T>(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, IDictionary<T, string> supportedPairs, T initialValue)
        {
            return new EnumAttributeModel<T>(accessBehavior, updateBehavior, helpSource, EnumAttribute<T>.ConvertEnumStringPairsToInformationPairs(supportedPairs), initialValue);
        }

        public static IDoubleRelativeWaveformAttribute CreateDoubleRelativeWaveformAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource)
        {
            return new DoubleRelativeWaveformAttributeModel(accessBehavior, updateBehavior, helpSource);
        }
    }

    /// <summary>Common behaviour of the model attributes: value, name, access, availability and notification. Other attribute kinds derive from <see cref="AttributeBase{T}"/>.</summary>
    public abstract class AttributeBase : IAttribute
    {
        [ThreadStatic]
        private static int _userActionDepth;

        private readonly HashSet<AttributeAccessModifier> _accessModifiers = new HashSet<AttributeAccessModifier>();
        private bool _markedReadOnly;

        protected AttributeBase(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource)
        {
            AccessBehavior = accessBehavior;
            UpdateBehavior = updateBehavior;
            HelpSource = helpSource ?? new HelpSource(string.Empty);
            Name = HelpSource.Identifier;
            Available = true;
        }

        protected AttributeBase(AttributeBase other)
        {
            AccessBehavior = other.AccessBehavior;
            UpdateBehavior = other.UpdateBehavior;
            HelpSource = other.HelpSource;
            Name = other.Name;
            Available = other.Available;
            _markedReadOnly = other._markedReadOnly;
            _accessModifiers.UnionWith(other._accessModifiers);
        }

        public event EventHandler<AttributeValueChangedEventArgs> ValueChanged;

        public string Name { get; set; }

        public HelpSource HelpSource { get; }

        public AttributeAccessBehavior AccessBehavior { get; }

        public UpdateBehavior UpdateBehavior { get; }

        public abstract Type ValueType { get; }

        public abstract object Value { get; set; }

        public abstract string CurrentValueAsString { get; }

        public bool Available { get; private set; }

        public bool IsReadOnly =>
            _markedReadOnly
            || AccessBehavior == AttributeAccessBehavior.AlwaysReadOnly
            || (_accessModifiers.Contains(AttributeAccessModifier.InactiveSession) && AccessBehavior != AttributeAccessBehavior.AlwaysReadWrite)
            || (_accessModifiers.Contains(AttributeAccessModifier.MonitorMode) && AccessBehavior == AttributeAccessBehavior.MonitorModeReadOnly);

        public IReadOnlyCollection<AttributeAccessModifier> AccessModifiers => _accessModifiers.ToList();

        protected static bool IsUserAction => _userActionDepth > 0;

        /// <summary>Marks the changes made while the returned scope is open as user actions.</summary>
        internal static IDisposable UserActionScope(bool isUserAction)
        {
            if (!isUserAction)
            {
                return NoScope.Instance;
            }

            _userActionDepth++;
            return new UserScope();
        }

        public abstract void SetValueFromString(string text);

        public void MarkAvailable() => Available = true;

        public void MarkNotAvailable() => Available = false;

        public void MarkReadOnly() => _markedReadOnly = true;

        public void UpdateReadWriteAccess() => _markedReadOnly = false;

        public void MarkDirty() => NotifyChanged(Value);

        public void AddAccessModifier(AttributeAccessModifier accessModifier) => _accessModifiers.Add(accessModifier);

        public void RemoveAccessModifier(AttributeAccessModifier accessModifier) => _accessModifiers.Remove(accessModifier);

        public override string ToString() => $"{Name} = {CurrentValueAsString}";

        protected void NotifyChanged(object oldValue)
        {
            bool isUserAction = IsUserAction;
            if (!AttributeChangeScope.TryDefer(this, oldValue, isUserAction, Raise))
            {
                Raise(new AttributeValueChangedEventArgs(this, oldValue, Value, isUserAction));
            }
        }

        protected UpdateAction CreateSetAction(Action set)
        {
            return new UpdateAction(() =>
            {
                using (UserActionScope(true))
                {
                    set();
                }
            }, UpdateBehavior);
        }

        private void Raise(AttributeValueChangedEventArgs args)
        {
            ValueChanged?.Invoke(this, args);
        }

        private sealed class UserScope : IDisposable
        {
            private bool _disposed;

            public void Dispose()
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _userActionDepth--;
                }
            }
        }

        private sealed class NoScope : IDisposable
        {
            public static readonly NoScope Instance = new NoScope();

            public void Dispose()
            {
            }
        }
    }

    /// <summary>Holds a typed value; subclasses validate or coerce it.</summary>
    public abstract class AttributeBase<T> : AttributeBase
    {
        private T _value;

        protected AttributeBase(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, T initialValue)
            : base(accessBehavior, updateBehavior, helpSource)
        {
            _value = initialValue;
        }

        protected AttributeBase(AttributeBase<T> other)
            : base(other)
        {
            _value = other._value;
        }

        public T CurrentValue
        {
            get => _value;
            set => SetValue(value);
        }

        public override Type ValueType => typeof(T);

        public override object Value
        {
            get => _value;
            set => SetValue((T)ConvertValue(value));
        }

        public override string CurrentValueAsString => FormatValue(_value);

        public UpdateAction CreateUpdateAction(T value) => CreateSetAction(() => CurrentValue = value);

        /// <summary>Returns the value to store, or throws when the value is refused.</summary>
        protected virtual T Validate(T value) => value;

        protected virtual string FormatValue(T value) => value?.ToString() ?? string.Empty;

        protected virtual object ConvertValue(object value)
        {
            return value is T ? value : Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected void SetValue(T value)
        {
            T accepted = Validate(value);
            if (EqualityComparer<T>.Default.Equals(_value, accepted))
            {
                return;
            }

            T old = _value;
            _value = accepted;
            NotifyChanged(old);
        }

        /// <summary>Stores a value without validation (used when the range itself changes).</summary>
        protected void SetValueUnchecked(T value)
        {
            if (EqualityComparer<T>.Default.Equals(_value, value))
            {
                return;
            }

            T old = _value;
            _value = value;
            NotifyChanged(old);
        }
    }

    internal sealed class BooleanAttributeModel : AttributeBase<bool>, IBooleanAttribute
    {
        public BooleanAttributeModel(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, bool initialValue, string enabledString, string disabledString)
            : base(accessBehavior, updateBehavior, helpSource, initialValue)
        {
            EnabledString = enabledString ?? "On";
            DisabledString = disabledString ?? "Off";
        }

        private BooleanAttributeModel(BooleanAttributeModel other)
            : base(other)
        {
            EnabledString = other.EnabledString;
            DisabledString = other.DisabledString;
        }

        public string EnabledString { get; }

        public string DisabledString { get; }

        public bool Equals(IBooleanAttribute other) => ReferenceEquals(this, other);

        public IBooleanAttribute Duplicate() => new BooleanAttributeModel(this);

        public override void SetValueFromString(string text)
        {
            CurrentValue = ValueParsing.ParseBoolean(text, EnabledString, DisabledString);
        }

        protected override string FormatValue(bool value) => value ? EnabledString : DisabledString;

        public IBooleanViewModelAttribute CreateBooleanViewModelAttribute(IAttributeUpdateStrategy attributeUpdater)
        {
            return new BooleanViewModelAttribute(this, attributeUpdater, null, string.Empty, BooleanControlType.CheckBox);
        }

        public IBooleanViewModelAttribute CreateBooleanViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, BooleanControlType controlType = BooleanControlType.CheckBox)
        {
            return new BooleanViewModelAttribute(this, attributeUpdater, parent, label, controlType);
        }

        public IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater)
        {
            return CreateEnumViewModelAttribute(attributeUpdater, null, string.Empty);
        }

        public IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, EnumControlType controlType = EnumControlType.ComboBox)
        {
            return CreateEnumViewModelAttribute(attributeUpdater, parent, label, controlType, null);
        }

        public IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, EnumControlType controlType, EnumViewModelAttributeStrategyForBooleanAttribute strategy)
        {
            var choices = new List<EnumChoice> { new EnumChoice(true, EnabledString, true), new EnumChoice(false, DisabledString, true) };
            if (strategy != null)
            {
                choices.RemoveAll(choice => (bool)choice.Value != strategy.Value);
            }

            return new EnumViewModelAttribute(this, attributeUpdater, parent, label, controlType, ViewModelAttributeOptions.None, false, () => choices, value => CreateUpdateAction((bool)value));
        }
    }

    internal sealed class StringAttributeModel : AttributeBase<string>, IStringAttribute
    {
        public StringAttributeModel(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, string initialValue)
            : base(accessBehavior, updateBehavior, helpSource, initialValue ?? string.Empty)
        {
        }

        private StringAttributeModel(StringAttributeModel other)
            : base(other)
        {
        }

        public IStringAttribute Duplicate() => new StringAttributeModel(this);

        public override void SetValueFromString(string text) => CurrentValue = text;

        protected override string Validate(string value) => value ?? string.Empty;

        protected override object ConvertValue(object value) => value?.ToString() ?? string.Empty;

        public IStringViewModelAttribute CreateStringViewModelAttribute(IAttributeUpdateStrategy attributeUpdater)
        {
            return new StringViewModelAttribute(this, attributeUpdater, null, string.Empty, StringControlType.TextBox, ViewModelAttributeOptions.None, false, null);
        }

        public IStringViewModelAttribute CreateStringViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label = "", bool canEdit = true, StringControlType controlType = StringControlType.TextBox)
        {
            return new StringViewModelAttribute(this, attributeUpdater, parent, label, controlType, ViewModelAttributeOptions.None, !canEdit, null);
        }

        public IStringViewModelAttribute CreateReadOnlyStringViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, StringControlType controlType = StringControlType.Label, ViewModelAttributeOptions options = ViewModelAttributeOptions.None)
        {
            return new StringViewModelAttribute(this, attributeUpdater, parent, label, controlType, options, true, null);
        }

        public IStringViewModelAttribute CreateReadOnlyColorViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, string text, bool isTier3, bool isCommandContext)
        {
            return new StringViewModelAttribute(this, attributeUpdater, parent, label, StringControlType.Label, ViewModelAttributeOptions.None, true, text);
        }
    }

    internal sealed class DoubleAttributeModel : AttributeBase<double>, IDoubleAttribute
    {
        public DoubleAttributeModel(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, bool isCoercible, double minimum, double maximum, double initialValue, double interval, MetricUnits units, DoubleValueFormatter formatter, double timeout)
            : base(accessBehavior, updateBehavior, helpSource, initialValue)
        {
            if (minimum > maximum)
            {
                throw new ArgumentException($"{Name}: minimum {minimum} is above maximum {maximum}.");
            }

            IsCoercible = isCoercible;
            Minimum = minimum;
            Maximum = maximum;
            Interval = interval;
            Formatter = formatter ?? new DoubleValueFormatter(Semiconductor.Specifications.DoubleFormattingMode.Metric, units ?? UnitsFactory.CreateMetricUnits(Converters.Units.None), 6);
            Units = units ?? Formatter.Units;
            Timeout = timeout;
            // The initial value is held as given; the range applies to later sets.
        }

        private DoubleAttributeModel(DoubleAttributeModel other)
            : base(other)
        {
            IsCoercible = other.IsCoercible;
            Minimum = other.Minimum;
            Maximum = other.Maximum;
            Interval = other.Interval;
            Units = other.Units.Duplicate();
            Formatter = other.Formatter.Duplicate();
            Timeout = other.Timeout;
        }

        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public double Interval { get; set; }

        public bool IsCoercible { get; }

        public MetricUnits Units { get; private set; }

        public DoubleValueFormatter Formatter { get; }

        public double Timeout { get; }

        public string FormattedValueWithUnits => Formatter.FormatValueWithUnit(CurrentValue);

        public IDoubleAttribute Duplicate() => new DoubleAttributeModel(this);

        public void CoerceAndUpdateValue(double value) => SetValueUnchecked(Coerce(value));

        public void UpdateRange(double minimum, double maximum, MetricUnits units)
        {
            if (minimum > maximum)
            {
                throw new ArgumentException($"{Name}: minimum {minimum} is above maximum {maximum}.");
            }

            Minimum = minimum;
            Maximum = maximum;
            if (units != null)
            {
                Units = units;
            }

            if (CurrentValue < minimum || CurrentValue > maximum)
            {
                SetValueUnchecked(Coerce(CurrentValue));
            }
        }

        public void UpdateRangeAndValue(double value, double minimum, double maximum, MetricUnits units)
        {
            UpdateRange(minimum, maximum, units);
            CoerceAndUpdateValue(value);
        }

        /// <summary>Sets the increment to one percent of the current value's decade.</summary>
        public void UpdateIntervalBasedOnCurrentValue()
        {
            Interval = DoubleAttribute.GetPercentageIntervalForValue(CurrentValue);
        }

        public override void SetValueFromString(string text)
        {
            CurrentValue = ValueParsing.ParseNumber(text);
        }

        protected override double Validate(double value)
        {
            if (double.IsNaN(value))
            {
                throw new ArgumentException($"{Name}: NaN is not a valid value.");
            }

            if (IsCoercible)
            {
                return Coerce(value);
            }

            if (value < Minimum || value > Maximum)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"{Name}: {value.ToString(CultureInfo.InvariantCulture)} is outside [{Minimum.ToString(CultureInfo.InvariantCulture)}, {Maximum.ToString(CultureInfo.InvariantCulture)}].");
            }

            return value;
        }

        protected override string FormatValue(double value) => Formatter.FormatValueWithUnit(value);

        private double Coerce(double value) => double.IsNaN(value) ? CurrentValue : Math.Min(Maximum, Math.Max(Minimum, value));

        public IDoubleViewModelAttribute CreateDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater)
        {
            return new DoubleViewModelAttribute(this, attributeUpdater, null, string.Empty, default, ViewModelAttributeOptions.None, false, null);
        }

        public IDoubleViewModelAttribute CreateDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, NumericTextBoxInteractionModes interactionModes = default)
        {
            return new DoubleViewModelAttribute(this, attributeUpdater, parent, label, interactionModes, ViewModelAttributeOptions.None, false, null);
        }

        public IDoubleViewModelAttribute CreateReadOnlyDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label)
        {
            return new DoubleViewModelAttribute(this, attributeUpdater, parent, label, default, ViewModelAttributeOptions.None, true, null);
        }

        public IDoubleViewModelAttribute CreateCoercibleDoubleViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, NumericTextBoxInteractionModes interactionModes, ViewModelAttributeOptions options, Func<double, double> coerceValue)
        {
            return new DoubleViewModelAttribute(this, attributeUpdater, parent, label, interactionModes, options, false, coerceValue);
        }
    }

    internal sealed class IntegerAttributeModel : AttributeBase<long>, IIntegerAttribute
    {
        public IntegerAttributeModel(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, MetricUnits units, long minimum, long maximum, long initialValue, long interval)
            : base(accessBehavior, updateBehavior, helpSource, initialValue)
        {
            if (minimum > maximum)
            {
                throw new ArgumentException($"{Name}: minimum {minimum} is above maximum {maximum}.");
            }

            Minimum = minimum;
            Maximum = maximum;
            Interval = Math.Max(1, interval);
            Units = units ?? UnitsFactory.CreateIntegerUnits(Converters.Units.None);
        }

        private IntegerAttributeModel(IntegerAttributeModel other)
            : base(other)
        {
            Minimum = other.Minimum;
            Maximum = other.Maximum;
            Interval = other.Interval;
            Units = other.Units.Duplicate();
        }

        public long Minimum { get; private set; }

        public long Maximum { get; private set; }

        public long Interval { get; set; }

        public MetricUnits Units { get; }

        public string FormattedValueWithUnits => CurrentValueAsString;

        public IIntegerAttribute Duplicate() => new IntegerAttributeModel(this);

        public void UpdateRange(long minimum, long maximum)
        {
            if (minimum > maximum)
            {
                throw new ArgumentException($"{Name}: minimum {minimum} is above maximum {maximum}.");
            }

            Minimum = minimum;
            Maximum = maximum;
            SetValueUnchecked(Math.Min(maximum, Math.Max(minimum, CurrentValue)));
        }

        /// <summary>Sets the increment to a tenth of the current value's decade (at least 1).</summary>
        public void UpdateIntervalBasedOnCurrentValue()
        {
            long value = Math.Abs(CurrentValue);
            Interval = value < 100 ? 1 : (long)Math.Pow(10, Math.Floor(Math.Log10(value)) - 1);
        }

        public override void SetValueFromString(string text)
        {
            CurrentValue = (long)Math.Round(ValueParsing.ParseNumber(text));
        }

        protected override long Validate(long value)
        {
            if (value < Minimum || value > Maximum)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"{Name}: {value} is outside [{Minimum}, {Maximum}].");
            }

            return value;
        }

        protected override string FormatValue(long value)
        {
            string symbol = MetricUnits.GetSymbol(Units.Unit);
            return string.IsNullOrEmpty(symbol) ? value.ToString(CultureInfo.CurrentCulture) : value.ToString(CultureInfo.CurrentCulture) + " " + symbol;
        }

        public IIntegerViewModelAttribute CreateIntegerViewModelAttribute(IAttributeUpdateStrategy attributeUpdater)
        {
            return new IntegerViewModelAttribute(this, attributeUpdater, null, string.Empty, false);
        }

        public IIntegerViewModelAttribute CreateIntegerViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label)
        {
            return new IntegerViewModelAttribute(this, attributeUpdater, parent, label, false);
        }

        public IIntegerViewModelAttribute CreateReadOnlyIntegerViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label)
        {
            return new IntegerViewModelAttribute(this, attributeUpdater, parent, label, true);
        }
    }

    internal sealed class EnumAttributeModel<T> : AttributeBase<T>, IEnumAttribute<T>
    {
        private Dictionary<T, IEnumValueInformation> _supportedPairs;

        public EnumAttributeModel(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource, IDictionary<T, IEnumValueInformation> supportedPairs, T initialValue)
            : base(accessBehavior, updateBehavior, helpSource, initialValue)
        {
            _supportedPairs = Copy(supportedPairs);
        }

        private EnumAttributeModel(EnumAttributeModel<T> other)
            : base(other)
        {
            _supportedPairs = Copy(other._supportedPairs);
        }

        public IDictionary<T, IEnumValueInformation> SupportedEnumValueInformationPairs => _supportedPairs;

        public IEnumAttribute<T> Duplicate() => new EnumAttributeModel<T>(this);

        public void UpdateSupportedEnumValueInformationPairs(IDictionary<T, IEnumValueInformation> supportedPairs)
        {
            _supportedPairs = Copy(supportedPairs);
            if (CurrentValue == null || !_supportedPairs.ContainsKey(CurrentValue))
            {
                if (_supportedPairs.Count > 0)
                {
                    var enabled = _supportedPairs.Where(pair => pair.Value == null || pair.Value.Enabled).Select(pair => pair.Key).ToList();
                    SetValueUnchecked(enabled.Count > 0 ? enabled[0] : _supportedPairs.Keys.First());
                }
            }
        }

        public void UpdateSupportedEnumValueInformationPairsAndValue(IDictionary<T, IEnumValueInformation> supportedPairs, T value)
        {
            var pairs = Copy(supportedPairs);
            CheckSupported(pairs, value);
            _supportedPairs = pairs;
            SetValueUnchecked(value);
        }

        public void UpdateSupportedEnumValuePairsAndValue(IDictionary<T, string> supportedPairs, T value)
        {
            UpdateSupportedEnumValueInformationPairsAndValue(EnumAttribute<T>.ConvertEnumStringPairsToInformationPairs(supportedPairs), value);
        }

        public override void SetValueFromString(string text)
        {
            CurrentValue = ValueParsing.FindChoice(_supportedPairs, text, Name);
        }

        protected override T Validate(T value)
        {
            CheckSupported(_supportedPairs, value);
            return value;
        }

        protected override string FormatValue(T value)
        {
            return value != null && _supportedPairs.TryGetValue(value, out var information) && information?.ValueAsString != null
                ? information.ValueAsString
                : value?.ToString() ?? string.Empty;
        }

        protected override object ConvertValue(object value)
        {
            if (value is T)
            {
                return value;
            }

            if (value is string text)
            {
                return ValueParsing.FindChoice(_supportedPairs, text, Name);
            }

            return typeof(T).IsEnum ? Enum.ToObject(typeof(T), value) : Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private void CheckSupported(IDictionary<T, IEnumValueInformation> pairs, T value)
        {
            if (value == null || !pairs.ContainsKey(value))
            {
                throw new ArgumentException($"{Name}: '{value}' is not one of the supported values ({string.Join(", ", pairs.Keys)}).", nameof(value));
            }
        }

        private static Dictionary<T, IEnumValueInformation> Copy(IDictionary<T, IEnumValueInformation> pairs)
        {
            return pairs == null ? new Dictionary<T, IEnumValueInformation>() : new Dictionary<T, IEnumValueInformation>(pairs);
        }

        public IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater)
        {
            return CreateEnumViewModelAttribute(attributeUpdater, null, string.Empty);
        }

        public IEnumViewModelAttribute CreateEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, EnumControlType controlType = EnumControlType.ComboBox, ViewModelAttributeOptions options = ViewModelAttributeOptions.None)
        {
            return new EnumViewModelAttribute(this, attributeUpdater, parent, label, controlType, options, false, GetChoices, value => CreateUpdateAction((T)value));
        }

        public IEnumViewModelAttribute CreateReadOnlyEnumViewModelAttribute(IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label)
        {
            return new EnumViewModelAttribute(this, attributeUpdater, parent, label, EnumControlType.Label, ViewModelAttributeOptions.None, true, GetChoices, value => CreateUpdateAction((T)value));
        }

        private IReadOnlyList<EnumChoice> GetChoices()
        {
            return _supportedPairs
                .Where(pair => pair.Value == null || !pair.Value.Hidden)
                .Select(pair => new EnumChoice(pair.Key, pair.Value?.ValueAsString ?? pair.Key?.ToString(), pair.Value == null || pair.Value.Enabled))
                .ToList();
        }
    }

    internal sealed class DoubleRelativeWaveformAttributeModel : AttributeBase<RelativeWaveform<double>>, IDoubleRelativeWaveformAttribute
    {
        private AcquisitionMode _acquisitionMode;
        private double[] _averagedData;
        private int _averagedCount;

        public DoubleRelativeWaveformAttributeModel(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, HelpSource helpSource)
            : base(accessBehavior, updateBehavior, helpSource, RelativeWaveform<double>.Empty)
        {
        }

        private DoubleRelativeWaveformAttributeModel(DoubleRelativeWaveformAttributeModel other)
            : base(other)
        {
            _acquisitionMode = other._acquisitionMode;
            _averagedData = (double[])other._averagedData?.Clone();
            _averagedCount = other._averagedCount;
        }

        public AcquisitionMode AcquisitionMode => _acquisitionMode;

        public bool IsAveraged => _averagedData != null;

        public IDoubleRelativeWaveformAttribute Duplicate() => new DoubleRelativeWaveformAttributeModel(this);

        public void UpdateWaveform(double startTime, double timeOffset, double sampleInterval, AcquisitionMode acquisitionMode, double[] data)
        {
            _acquisitionMode = acquisitionMode;
            SetValueUnchecked(new RelativeWaveform<double>((double[])(data ?? Array.Empty<double>()).Clone(), startTime, sampleInterval, timeOffset));
        }

        public void UpdateTimeOffset(double timeOffset)
        {
            SetValueUnchecked(CurrentValue.WithTimeOffset(timeOffset));
        }

        public void ClearWaveform()
        {
            ResetAverage();
            SetValueUnchecked(new RelativeWaveform<double>(Array.Empty<double>(), CurrentValue.StartTime, CurrentValue.SampleInterval, CurrentValue.TimeOffset));
        }

        public int GetIndexAtTimeInSeconds(double secondsSinceTriggerPosition)
        {
            var waveform = CurrentValue;
            if (waveform.SampleInterval <= 0)
            {
                return -1;
            }

            return (int)Math.Round((secondsSinceTriggerPosition - waveform.StartTime) / waveform.SampleInterval, MidpointRounding.AwayFromZero);
        }

        public void Average(int averagingCount, int skew)
        {
            var waveform = CurrentValue;
            double[] current = waveform.GetBuffer(false);
            if (_averagedData == null)
            {
                _averagedData = (double[])current.Clone();
                _averagedCount = 1;
            }
            else
            {
                _averagedCount = Math.Min(_averagedCount + 1, Math.Max(1, averagingCount));
                var averaged = new double[current.Length];
                for (int i = 0; i < current.Length; i++)
                {
                    int previousIndex = i + skew;
                    averaged[i] = previousIndex >= 0 && previousIndex < _averagedData.Length
                        ? _averagedData[previousIndex] + ((current[i] - _averagedData[previousIndex]) / _averagedCount)
                        : current[i];
                }

                _averagedData = averaged;
            }

            SetValueUnchecked(new RelativeWaveform<double>((double[])_averagedData.Clone(), waveform.StartTime, waveform.SampleInterval, waveform.TimeOffset));
        }

        public void ResetAverage()
        {
            _averagedData = null;
            _averagedCount = 0;
        }

        public override void SetValueFromString(string text)
        {
            throw new InvalidOperationException($"{Name}: a waveform cannot be set from text.");
        }

        protected override string FormatValue(RelativeWaveform<double> value)
        {
            return value == null ? string.Empty : $"{value.SampleCount} samples, dt {value.SampleInterval.ToString("G4", CultureInfo.InvariantCulture)} s, t0 {value.StartTimeWithOffset.ToString("G4", CultureInfo.InvariantCulture)} s";
        }
    }

    /// <summary>Text to value conversions for <see cref="IAttribute.SetValueFromString"/>.</summary>
    internal static class ValueParsing
    {
        private static readonly Dictionary<string, int> _prefixExponents = new Dictionary<string, int>(StringComparer.Ordinal)
        {
            ["a"] = -18, ["f"] = -15, ["p"] = -12, ["n"] = -9, ["u"] = -6, ["\u00B5"] = -6, ["\u03BC"] = -6, ["m"] = -3, ["k"] = 3, ["M"] = 6, ["G"] = 9, ["T"] = 12
        };

        /// <summary>Parses "0.002", "2e-3", "2m", "2 mV", "2ms", "1.5 kHz", "50 %".</summary>
        public static double ParseNumber(string text)
        {
            if (TryParseNumber(text, out double value))
            {
                return value;
            }

            throw new FormatException($"'{text}' is not a number.");
        }

        public static bool TryParseNumber(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            string trimmed = text.Trim();
            if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }

            int end = 0;
            while (end < trimmed.Length && (char.IsDigit(trimmed[end]) || trimmed[end] == '.' || trimmed[end] == '-' || trimmed[end] == '+'
                   || ((trimmed[end] == 'e' || trimmed[end] == 'E') && end + 1 < trimmed.Length && (char.IsDigit(trimmed[end + 1]) || trimmed[end + 1] == '-' || trimmed[end + 1] == '+'))))
            {
                end++;
            }

            if (end == 0 || !double.TryParse(trimmed.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            string suffix = trimmed.Substring(end).Trim();
            if (suffix.Length == 0)
            {
                return true;
            }

            // A known unit alone ("V", "s", "Hz", "%") means no prefix; otherwise the first letter is the prefix.
            string[] units = { "V", "s", "Hz", "%", "Vrms", "dB", "dBm", "dBV", "S", "pts", "x" };
            if (units.Contains(suffix))
            {
                return true;
            }

            string first = suffix.Substring(0, 1);
            if (_prefixExponents.TryGetValue(first, out int exponent))
            {
                value *= Math.Pow(10, exponent);
                return true;
            }

            return false;
        }

        public static bool ParseBoolean(string text, string enabledString, string disabledString)
        {
            string trimmed = (text ?? string.Empty).Trim();
            if (string.Equals(trimmed, enabledString, StringComparison.OrdinalIgnoreCase) || trimmed == "1"
                || trimmed.Equals("true", StringComparison.OrdinalIgnoreCase) || trimmed.Equals("on", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.Equals(trimmed, disabledString, StringComparison.OrdinalIgnoreCase) || trimmed == "0"
                || trimmed.Equals("false", StringComparison.OrdinalIgnoreCase) || trimmed.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            throw new FormatException($"'{text}' is neither true/on nor false/off.");
        }

        /// <summary>The supported value whose display text or own text matches, else the one numerically equal.</summary>
        public static T FindChoice<T>(IDictionary<T, IEnumValueInformation> pairs, string text, string attributeName)
        {
            string trimmed = (text ?? string.Empty).Trim();
            foreach (var pair in pairs)
            {
                if (string.Equals(pair.Value?.ValueAsString, trimmed, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(pair.Key?.ToString(), trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Key;
                }
            }

            if (TryParseNumber(trimmed, out double number))
            {
                foreach (var pair in pairs)
                {
                    if ((pair.Key is IConvertible && !(pair.Key is string) && !(pair.Key is Enum) && EqualityUtility.EqualWithinTolerance(Convert.ToDouble(pair.Key, CultureInfo.InvariantCulture), number))
                        || (TryParseNumber(pair.Value?.ValueAsString, out double shown) && EqualityUtility.EqualWithinTolerance(shown, number)))
                    {
                        return pair.Key;
                    }
                }
            }

            throw new ArgumentException($"{attributeName}: '{text}' is not one of the supported values ({string.Join(", ", pairs.Select(pair => pair.Value?.ValueAsString ?? pair.Key?.ToString()))}).");
        }
    }

    public static class CollectionExtensions
    {
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
