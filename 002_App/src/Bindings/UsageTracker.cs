/*
 * Keeps one open resource usage record for each combination of resource, owner and state. New
 * records are appended to a ResourceUsageLog, and each record is ended when its usage is reported
 * finished. StartUsage either adds a record to the log or adds units to the open one. RecordUsage
 * finds the open record, falling back to looser matching, and hands it to EndUsage; CloseUsagesAt
 * records a state change on every open record of one resource. The dictionary of open records is
 * the shared state. Once the log's count reaches the configured threshold after a RecordUsage
 * call, the optional action runs once and all later start and record calls do nothing; at
 * simulation end every open record is closed and reopened at the end time.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bindings
{
    /// <summary>
    /// Tracks the active resource usage records and writes them to a resource usage log.
    /// </summary>
    internal class UsageTracker : PropertyGrid.ISimulationEndListener
    {
        private readonly Properties.ResourceUsageLog _log;
        private readonly Properties.ExpressionPickupLog _externalDatabase;
        private readonly Descriptors.IStatisticsSettings _definition;
        /// <summary>
        /// Open records keyed by resource, owner and state. Each value pairs the record with the
        /// agent passed to the StartUsage call that created it, and NotifySimulationEnded reuses
        /// that agent when reopening.
        /// </summary>
        private readonly Dictionary<UsageKey, System.Tuple<Tables.ResourceUsageRecord, Storage.ObjectRunSpace>> _items = new Dictionary<UsageKey, System.Tuple<Tables.ResourceUsageRecord, Storage.ObjectRunSpace>>();

        /// <summary>
        /// Have we hit our compression threshold
        /// </summary>
        private bool _compressionTriggered;
        /// <summary>
        /// Log size at which tracking stops; with the default int.MaxValue the check only fires if
        /// the log reaches that many records.
        /// </summary>
        private int _startingCompressionCount;
        /// <summary>
        /// Invoked once, at the moment the threshold is reached; may be null.
        /// </summary>
        private System.Action _compressionAction;

        public UsageTracker(Properties.ResourceUsageLog log, Properties.ExpressionPickupLog externalDatabase, Descriptors.IStatisticsSettings entity, int startingCompressionCount = int.MaxValue, System.Action compressionAction = null)
        {
            _log = log;
            _externalDatabase = externalDatabase;
            _definition = entity;
            _startingCompressionCount = startingCompressionCount;
            _compressionAction = compressionAction;
        }

        /// <summary>
        /// Add or merge a record to the log.
        /// </summary>
        public void StartUsage(Storage.ObjectRunSpace agent, Storage.ObjectRunSpace resource, Storage.ObjectRunSpace owner, int taskId, int capacityIndex, System.DateTime time,
            PropertyGrid.ListReference2 state, PropertyGrid.ListReference2 ownerState, LogExpressions.ElementRunSpace objectUnderProcessing, Storage.ObjectRunSpace objectUnderProcessingFormerOwner, ComponentExtensions.ConversionContext logicalEntityIndex)
        {
            // noop if compression has occurred.
            if (_compressionTriggered)
            {
                return;
            }

            // StartUsage builds its key from state, while RecordUsage builds its key from
            // ownerState, so a start and its matching record call must pass the same value in
            // those positions to get an exact hit.
            var key = new UsageKey(resource, owner, state);
            System.Tuple<Tables.ResourceUsageRecord, Storage.ObjectRunSpace> item;
            // A second start for an open key adds units to the existing record instead of creating
            // a new log row.
            if (_items.TryGetValue(key, out item))
            {
                var rul = item.Item1;
                rul.UpdateUnitsOwned(capacityIndex, time, _externalDatabase, agent, resource, owner);
            }
            else
            {
                var rul = new Tables.ResourceUsageRecord(resource, owner, taskId, capacityIndex, time, _externalDatabase, agent, _definition, state, ownerState,
                    objectUnderProcessing, objectUnderProcessingFormerOwner, logicalEntityIndex);
                // Adding to the log indexes the record by resource and owner id and sets its time
                // origin.
                _log.Add(rul);
                _items[key] = new System.Tuple<Tables.ResourceUsageRecord, Storage.ObjectRunSpace>(rul, agent);
            }
        }

        /// <summary>
        /// Notify the log that a given record was ended.
        /// </summary>
        public void RecordUsage(Storage.ObjectRunSpace agent, Storage.ObjectRunSpace resource, Storage.ObjectRunSpace owner, int taskId, System.DateTime time, PropertyGrid.ListReference2 ownerState)
        {
            if (_compressionTriggered)
            {
                return;
            }

            var key = new UsageKey(resource, owner, ownerState);
            System.Tuple<Tables.ResourceUsageRecord, Storage.ObjectRunSpace> tuple;
            if (_items.TryGetValue(key, out tuple))
            {
                EndUsage(agent, resource, owner, taskId, time, key, tuple);
            }
            else
            {
                // no matching key, attempt to find a relaxed match.
                var matches = _items.Keys.Where(itemKey => ((itemKey.GetProcess() == owner) && (itemKey.GetResource() == resource)) && (ownerState.IsEmpty() ? true : !itemKey.GetUsageRule().IsEmpty())).ToArray();

                // This second pass runs only for a non-empty ownerState that found no candidates,
                // and it drops the state test entirely.
                if (matches.Length == 0 && !ownerState.IsEmpty())
                {
                    // hmm. no match; try again by ignoring state completely
                    matches = _items.Keys.Where(itemKey => (itemKey.GetProcess() == owner) && (itemKey.GetResource() == resource)).ToArray();
                }

                // Zero or several candidates end nothing. For example, two open entries for the
                // same resource and owner with different states, plus an unmatched ownerState,
                // give two candidates, and the call leaves both open.
                if (matches.Length == 1)
                {
                    // OK. Single match. Ending this task.
                    key = matches[0];
                    if (_items.TryGetValue(key, out tuple))
                    {
                        EndUsage(agent, resource, owner, taskId, time, key, tuple);
                    }
                }
            }

            // force compression.
            if (_log.Count >= _startingCompressionCount && !_compressionTriggered)
            {
                _compressionTriggered = true;

                _compressionAction?.Invoke();
            }
        }

        /// <summary>
        /// Logically end a record for a given model entity
        /// </summary>
        private void EndUsage(Storage.ObjectRunSpace agent, Storage.ObjectRunSpace resource, Storage.ObjectRunSpace owner, int taskId, System.DateTime time, UsageKey key, System.Tuple<Tables.ResourceUsageRecord, Storage.ObjectRunSpace> tuple)
        {
            var ql = tuple.Item1;
            // When ReleaseUnits returns true the record is finished; otherwise it stays open and
            // tracked with its remaining units.
            if (ql.ReleaseUnits(taskId, time, _externalDatabase, agent, resource, owner))
            {
                // A record whose start and end coincide covers no simulated time, so it is removed
                // from the log as well; the search compares records by reference.
                if (ql.StartTime == ql.EndTime)
                {
                    // hmm. Never made it through a time tick for this record; kill it dead.
                    var index = ComponentExtensions.CollectionHelper.FindIndex<Tables.ResourceUsageRecord>(_log, u => u == ql);
                    if (index != -1)
                    {
                        _log.RemoveAt(index);
                    }
                }
                // The key is dropped whether or not the record stayed in the log, so a later start
                // for the same key creates a new record.
                _items.Remove(key);
            }
        }

        /// <summary>
        /// Ends all tasks immediately, that are active for a given resource.
        /// </summary>
        public void CloseUsagesAt(Storage.ObjectRunSpace agent, System.DateTime simTime, bool isCancel = false)
        {
            // Matching records are only notified, not removed, so they remain open in the
            // dictionary afterwards.
            foreach (var pair in _items)
            {
                if (pair.Key.GetResource() == agent)
                {
                    pair.Value.Item1.RecordStateChange(agent, simTime, isCancel);
                }
            }
        }

        public bool NotifySimulationEnded(System.DateTime endTime, ComponentExtensions.ConversionContext random)
        {
            // End usages and tasks for everything that is still running.
            var pairs = (from recordAndItsAgent in _items
                         orderby recordAndItsAgent.Value.Item1.StartTime, recordAndItsAgent.Key.GetResource().DisplayName, recordAndItsAgent.Key.GetProcess().DisplayName
                         select recordAndItsAgent).ToArray();

            foreach (var p in pairs)
            {
                var agent = p.Key.GetResource();
                var resource = p.Key.GetProcess();
                var ownerState = p.Key.GetUsageRule();
                var owner = p.Value.Item2;
                var capacityIndex = p.Value.Item1.currentUnitsOwned;

                // Sends a cancel-flagged state change to every open record of this key's resource.
                // The record is then ended, and a new one is started at endTime with an empty
                // owner state.
                CloseUsagesAt(agent, endTime, true);

                var taskId = p.Value.Item1.TaskId;
                RecordUsage(owner, agent, resource, capacityIndex, endTime, ownerState);
                StartUsage(owner, agent, resource, taskId, capacityIndex, endTime, ownerState, PropertyGrid.ListReference2.Empty, null, null, random);
            }

            // True when at least one record was still open at the end.
            return pairs.Length > 0;
        }

        /// <summary>
        /// Keyed record for quick retrieval of records in the log when you don't konw the id.
        /// </summary>
        private readonly struct UsageKey : System.IEquatable<UsageKey>
        {
            private readonly Storage.ObjectRunSpace _resource;
            private readonly Storage.ObjectRunSpace _process;
            private readonly PropertyGrid.ListReference2 _usageRule;

            public UsageKey(Storage.ObjectRunSpace resource, Storage.ObjectRunSpace owner, PropertyGrid.ListReference2 state)
            {
                _resource = resource;
                _process = owner;
                _usageRule = state;
            }

            public Storage.ObjectRunSpace GetResource()
            {
                return _resource;
            }

            public Storage.ObjectRunSpace GetProcess()
            {
                return _process;
            }

            public PropertyGrid.ListReference2 GetUsageRule()
            {
                return _usageRule;
            }

            /// <summary>
            /// XOR of all three fields' hashes, so the usage rule affects which bucket a key lands
            /// in.
            /// </summary>
            public override int GetHashCode()
            {
                return _resource.GetHashCode() ^ _process.GetHashCode() ^ _usageRule.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                var o = (UsageKey)obj;
                if (o._process.DisplayName == _process.DisplayName && o._resource == _resource)
                {
                    return o._usageRule.Equals(_usageRule);
                }
                return false;
            }

            /// <summary>
            /// Dictionary's default comparer calls this IEquatable overload, which compares process
            /// and resource by reference and does not look at the usage rule.
            /// </summary>
            public bool Equals(UsageKey other)
            {
                return other._process == _process && other._resource == _resource;
            }
        }
    }
}
