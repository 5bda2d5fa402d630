// Stand-in for the host framework's NationalInstruments.Debug namespace: the instrument operations base.
using System;
using System.Collections.Generic;
using NationalInstruments.Collections;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs.Internal;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.SemiconductorModules;

namespace NationalInstruments.Debug
{
    /// <summary>
    /// The host's instrument operations: holds the driver, and turns the host's calls (configure, monitor mode,
    /// statistics) into the plug-in's overrides.
    /// </summary>
    public abstract class InstrumentOperations<TMemento, TDriverOperations> : IInstrumentOperations<TMemento, TDriverOperations>
        where TDriverOperations : class, NationalInstruments.InstrumentFramework.IDriverOperations
    {
        private ISessionOperations _sessionOperations;
        private bool _sessionOperationsCreated;
        private readonly DriverUtility _defaultDriverUtility = new DriverUtility();

        protected InstrumentOperations(IDriverFactory driverFactory, TDriverOperations driverOperations, IInstrumentNotificationCollection notificationCollection, IWorkSequencer workSequencer)
        {
            Verifier.VerifyArgumentIsNotNull(driverOperations, nameof(driverOperations));
            DriverFactory = driverFactory;
            DriverOperations = driverOperations;
            NotificationCollection = notificationCollection;
            WorkSequencer = workSequencer;
        }

        public TDriverOperations DriverOperations { get; }

        public IInstrument MonitorModeChangeObserver { get; set; }

        public IInstrument ConnectionStatusChangeObserver { get; set; }

        public IInstrument InstrumentDebugInformation { get; set; }

        /// <summary>The session operations of the driver (null when the driver has none).</summary>
        public ISessionOperations SessionOperations
        {
            get
            {
                if (!_sessionOperationsCreated)
                {
                    _sessionOperations = CreateSessionOperations(DriverFactory, DriverOperations);
                    _sessionOperationsCreated = true;
                }

                return _sessionOperations;
            }
        }

        public bool AutoMonitoringSupported => SupportsAutoMonitoring;

        protected IDriverFactory DriverFactory { get; }

        /// <summary>The driver's utility (terminals information), from the driver factory.</summary>
        protected DriverUtility DriverUtility => DriverFactory?.DriverUtility ?? _defaultDriverUtility;

        protected IInstrumentNotificationCollection NotificationCollection { get; }

        protected IWorkSequencer WorkSequencer { get; }

        /// <summary>True once a configuration has been written to the driver.</summary>
        protected bool Validated { get; private set; }

        protected virtual bool SupportsAutoMonitoring => false;

        public virtual void Start(TMemento instrumentMemento)
        {
        }

        public virtual void Stop(TMemento instrumentMemento)
        {
            DriverOperations.Abort();
        }

        public virtual void Close(TMemento instrumentMemento)
        {
            DriverOperations.Abort();
            Validated = false;
        }

        public virtual void QueryConfiguration(TMemento instrumentMemento)
        {
        }

        public virtual void UpdateImmediateAttributes(TMemento instrumentMemento, IEnumerable<IAttribute> changedImmediateDriverAttributes)
        {
        }

        public virtual bool ShouldClearConfiguration(IUpdateInformation updateInformation)
        {
            return DefaultShouldClearConfiguration(updateInformation);
        }

        public void UpdateConfiguration(TMemento instrumentMemento, IUpdateInformation updateInformation, SessionType sessionType)
        {
            PreUpdateInstrumentConfiguration(instrumentMemento, updateInformation);
            UpdateInstrumentConfiguration(instrumentMemento, updateInformation, sessionType);
            Validated = true;
        }

        public void ChangeMonitorMode(TMemento instrumentMemento, IUpdateInformation updateInformation)
        {
            var result = DebugControlSupported(instrumentMemento);
            if (result != null && !ReferenceEquals(result, ValidationResult.Success))
            {
                throw new InvalidOperationException(result.ToString());
            }

            ChangeInstrumentMonitorMode(instrumentMemento, updateInformation);
        }

        public void ResetStatistics(TMemento instrumentMemento)
        {
            ResetInstrumentStatistics(instrumentMemento);
        }

        /// <summary>The whole configuration is written again when the instrument comes from its uninitialized state.</summary>
        protected bool DefaultShouldClearConfiguration(IUpdateInformation updateInformation)
        {
            return updateInformation != null && updateInformation.FromState == InstrumentState.Unitialized;
        }

        protected abstract void UpdateInstrumentConfiguration(TMemento instrumentMemento, IUpdateInformation updateInformation, SessionType sessionType);

        protected virtual void PreUpdateInstrumentConfiguration(TMemento instrumentMemento, IUpdateInformation updateInformation)
        {
        }

        protected virtual void ChangeInstrumentMonitorMode(TMemento instrumentMemento, IUpdateInformation updateInformation)
        {
        }

        protected virtual ValidationResult DebugControlSupported(TMemento instrumentMemento)
        {
            return ValidationResult.Success;
        }

        protected virtual void ResetInstrumentStatistics(TMemento instrumentMemento)
        {
        }

        protected virtual ISessionOperations CreateSessionOperations(IDriverFactory driverFactory, TDriverOperations driverOperations)
        {
            return null;
        }
    }
}
