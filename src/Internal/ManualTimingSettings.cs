/*
 * Keeps a master ManualOverride switch and three switches that choose manual or automatic for
 * record length, sample rate and RBW, and keeps them consistent. Each changed switch goes through
 * Configure to its own routine, which clears switches that conflict. With override off, turning a
 * quantity manual leaves it as the only manual one. With override on, sample rate and record
 * length are forced manual and RBW automatic. Remote debug control forces override on and caches
 * the previous value, which Stopped restores. Tracked FFT channels let manual RBW be dropped when
 * the last one is removed, and the lexicon imports or exports all four switches.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Debug;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class ManualTimingSettings : IManualTimingSettings, IConfigurationExchange
    {
        /// <summary>
        /// Defaults to false and uses the same access and update behaviors as the three
        /// per-quantity switches, but is labelled with the framework's On/Off strings instead of
        /// the scope's manual/automatic strings.
        /// </summary>
        public IBooleanAttribute ManualOverride { get; } = AttributeFactory.CreateBooleanAttribute(
            AttributeAccessBehavior.MonitorModeReadOnly,
            UpdateBehavior.StopToChange,
            new HelpSource("Scope.ManualTimingSettings.ManualOverride"),
            false,
            InstrumentFramework.Resources.Strings.On,
            InstrumentFramework.Resources.Strings.Off);

        public IBooleanAttribute UseManualRecordLength { get; } = CreateUseManualAttribute("Scope.ManualTimingSettings.UseManualRecordLength");

        public IBooleanAttribute UseManualSampleRate { get; } = CreateUseManualAttribute("Scope.ManualTimingSettings.UseManualSampleRate");

        public IBooleanAttribute UseManualRBW { get; } = CreateUseManualAttribute("Scope.ManualTimingSettings.UseManualRBW");

        public ManualTimingSettings()
        {
            // Holds only the three per-quantity switches, not ManualOverride; it feeds the
            // intersection in Configure and the synchronized-attribute set.
            ManualAttributes = new List<IBooleanAttribute>
            {
                UseManualRecordLength,
                UseManualSampleRate,
                UseManualRBW
            };
        }

        public bool TimingConfigurationIsManual => UseManualRecordLength.CurrentValue || UseManualSampleRate.CurrentValue || UseManualRBW.CurrentValue;

        private IEnumerable<IBooleanAttribute> ManualAttributes { get; }

        /// <summary>
        /// Clears only the three per-quantity switches; ManualOverride and
        /// _previousManualOverrideValue stay as they are.
        /// </summary>
        public void ResetAllManualModes()
        {
            UseManualRecordLength.CurrentValue = false;
            UseManualSampleRate.CurrentValue = false;
            UseManualRBW.CurrentValue = false;
        }

        public void Configure(IEnumerable<IAttribute> changedAttributes)
        {
            // Only boolean attributes that are one of the four switches pass, each at most once,
            // in the order the changed list yields them; when several change together, a later
            // routine can undo what an earlier one set.
            foreach (var manualAttribute in changedAttributes.OfType<IBooleanAttribute>().Intersect(
                ManualOverride.ToEnumerable().Concat(ManualAttributes)))
            {
                Configure(manualAttribute);
            }
        }

        public void ConfigureManualOverrideForDebugStateChange(InstrumentDebugState debugState)
        {
            // Other debug states are ignored; a Stopped that has no cached value from a preceding
            // Remote changes nothing.
            switch (debugState)
            {
                case InstrumentDebugState.Stopped:
                    ConfigureManualOverrideForStandalone();
                    break;

                case InstrumentDebugState.Remote:
                    ConfigureManualOverrideForDebugControl();
                    break;
            }
        }

        public IEnumerable<IAttribute> CollectSynchronizedTimingAttributes()
        {
            return ManualOverride.ToEnumerable().Concat(ManualAttributes);
        }

        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            // Only the override and RBW switches count as layout changes; switching sample rate or
            // record length mode does not.
            return new[] { ManualOverride, UseManualRBW };
        }

        public void OnChannelsAdded(IEnumerable<IChannel> channelsAdded)
        {
            // Only FFT channels are kept; other channel kinds are ignored.
            _fftChannels.AddRange(channelsAdded.OfType<IFFTChannel>());
        }

        public void OnChannelsRemoved(IEnumerable<IChannel> channelsRemoved)
        {
            foreach (var fftChannel in channelsRemoved.OfType<IFFTChannel>())
            {
                _fftChannels.Remove(fftChannel);
            }

            // Once the last tracked FFT channel is gone, manual RBW is switched back to automatic;
            // if it was already automatic nothing changes.
            if (!_fftChannels.Any() && UseManualRBW.CurrentValue)
            {
                UseManualRBW.CurrentValue = false;
                ValidateCurrentState();
            }
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // The cast throws InvalidCastException unless the lexicon is a ConfigurationLexicon;
            // the export flag makes the same calls serve both import and export.
            var configurationLexicon = (ConfigurationLexicon)lexicon;
            lexicon.ExchangeConfiguration(container, configurationLexicon.UseManualSampleRate, UseManualSampleRate, export);
            lexicon.ExchangeConfiguration(container, configurationLexicon.UseManualRecordLength, UseManualRecordLength, export);
            lexicon.ExchangeConfiguration(container, configurationLexicon.UseManualRBW, UseManualRBW, export);
            lexicon.ExchangeConfiguration(container, configurationLexicon.TimingSettingsManualOverride, ManualOverride, export);
        }

        private static IBooleanAttribute CreateUseManualAttribute(string helpSourceString)
        {
            return AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.StopToChange,
                new HelpSource(helpSourceString),
                false,
                Scope.Resources.Strings.ManualMode,
                Scope.Resources.Strings.AutomaticMode);
        }

        private void Configure(IBooleanAttribute updatedAttribute)
        {
            // Each per-quantity routine acts only when its own switch is now true, so turning a
            // switch off causes no follow-up changes.
            if (updatedAttribute.Equals(ManualOverride))
            {
                ConfigureManualOverride(true);
            }
            else if (updatedAttribute.Equals(UseManualSampleRate))
            {
                ConfigureUseManualSampleRate();
            }
            else if (updatedAttribute.Equals(UseManualRecordLength))
            {
                ConfigureUseManualRecordLength();
            }
            else if (updatedAttribute.Equals(UseManualRBW))
            {
                ConfigureUseManualRbw();
            }

            ValidateCurrentState();
        }

        private void ConfigureManualOverrideForDebugControl()
        {
            // The value from before debugging is cached before override is forced on, and false is
            // passed so the usage log does not record this change.
            _manualOverrideDebugStateChangeCachedValue = ManualOverride.CurrentValue;
            ManualOverride.CurrentValue = true;
            ConfigureManualOverride(false);
        }

        private void ConfigureManualOverrideForStandalone()
        {
            if (_manualOverrideDebugStateChangeCachedValue is bool manualOverrideStandaloneValue)
            {
                ManualOverride.CurrentValue = manualOverrideStandaloneValue;
                // The cache is cleared after the restore, so a repeated Stopped notification does
                // not restore again.
                _manualOverrideDebugStateChangeCachedValue = null;
                ConfigureManualOverride(false);
            }
        }

        private void ConfigureManualOverride(bool logCeip)
        {
            if (!ManualOverride.CurrentValue)
            {
                // Manual override is false. If IQ rate is in manual mode, we want to disable record length, since
                // the manual IQ rate may result in record length not being possible to set. If IQ rate is in automatic
                // mode, we want to disable IQ rate and fft resolution, since the fft resolution and iq rate are both updated
                // whenever record length is changed.
                if (UseManualSampleRate.CurrentValue)
                {
                    UseManualRecordLength.CurrentValue = false;
                    UseManualRBW.CurrentValue = false;
                }
                else if (UseManualRecordLength.CurrentValue)
                {
                    UseManualRBW.CurrentValue = false;
                }
            }
            else
            {
                // Manual override is true. All attributes should be manual for maximum control,
                // except FFT resolution, which will just follow the maximum resolution (smallest delta F).
                UseManualSampleRate.CurrentValue = true;
                UseManualRecordLength.CurrentValue = true;
                UseManualRBW.CurrentValue = false;
            }

            // track usage of manual overrides
            if (ManualOverride.CurrentValue != _previousManualOverrideValue)
            {
                // The baseline is updated even when logging is suppressed, so a Remote and Stopped
                // round trip logs nothing and ends with the baseline at the restored value.
                if (logCeip)
                {
                    ScopeCeipLogger.LogTimingManualOverride(ManualOverride.CurrentValue);
                }

                _previousManualOverrideValue = ManualOverride.CurrentValue;
            }
        }

        private void ConfigureUseManualSampleRate()
        {
            // Example: with override off and record length manual, turning sample rate manual
            // clears record length and RBW. With override on, record length stays manual and only
            // RBW is cleared.
            if (UseManualSampleRate.CurrentValue)
            {
                if (!ManualOverride.CurrentValue)
                {
                    UseManualRecordLength.CurrentValue = false;
                    UseManualRBW.CurrentValue = false;
                }
                else
                {
                    UseManualRBW.CurrentValue = false;
                }
            }
        }

        private void ConfigureUseManualRecordLength()
        {
            // Follows the same rule as ConfigureUseManualSampleRate, with sample rate and record
            // length swapped.
            if (UseManualRecordLength.CurrentValue)
            {
                if (!ManualOverride.CurrentValue)
                {
                    UseManualSampleRate.CurrentValue = false;
                    UseManualRBW.CurrentValue = false;
                }
                else
                {
                    UseManualRBW.CurrentValue = false;
                }
            }
        }

        private void ConfigureUseManualRbw()
        {
            if (UseManualRBW.CurrentValue)
            {
                // With override on, manual RBW throws InvalidOperationException.
                // ConfigureManualOverride clears RBW whenever override turns on, so this
                // combination arises only if RBW is turned manual while override is already on.
                if (!ManualOverride.CurrentValue)
                {
                    UseManualSampleRate.CurrentValue = false;
                    UseManualRecordLength.CurrentValue = false;
                }
                else
                {
                    // manual override is enabled, so RBW mode can't be true, as it is automatic
                    throw new System.InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Validates current state.
        /// </summary>
        private void ValidateCurrentState()
        {
        }

        private bool CurrentStateIsValid()
        {
            if (ManualOverride.CurrentValue)
            {
                // if user is in manual override mode, that means IFFT config must be in Manual mode
                return !UseManualRBW.CurrentValue;
            }

            return ManualAttributes.Count(attribute => attribute.CurrentValue) <= 1;
        }

        /// <summary>
        /// Starts false to match the attribute's default, so the first logged change is override
        /// becoming true.
        /// </summary>
        private bool _previousManualOverrideValue;

        // cached value of ManualOverride only if it was changed during debug-state related methods
        private bool? _manualOverrideDebugStateChangeCachedValue;

        /// <summary>
        /// Tracked only so OnChannelsRemoved can tell when no FFT channel is left.
        /// </summary>
        private readonly ISet<IFFTChannel> _fftChannels = new HashSet<IFFTChannel>();
    }
}
