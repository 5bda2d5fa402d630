/*
 * Bundles six delegates that together implement one trigger type: driver configuration, a driver
 * query into a batched setter, tier-two view-model attribute creation, settings-panel population,
 * export attribute collection, and the export check.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

internal sealed record TriggerBehavior(Action<IDriverOperations> Configure, Action<IDriverOperations, BatchedAttributeSetter> Query, Func<IAttributeUpdateStrategy, IGroupViewModelAttribute, IEnumerable<IViewModelAttribute>> CreateTierTwoViewModelAttributes, Action<ISettingsPanelViewModelAttributeBuilder, TriggerSettings, IInstrument> AddSettingsPanelViewModelAttributes, Func<IEnumerable<IAttributeDisplayInformation>> CollectAttributesForTestStandExport, Func<(bool, string)> CanExportToTestStand);
