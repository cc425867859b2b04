/*
 * Counts what one model definition contains and compares each count with a limit that depends on
 * the license edition. The counts cover process steps, object instances, definitions in the
 * project, dashboards, logged resources, targets, table states and output tables. The results go
 * into flags that the Has… getters read, and into two passive notifications on the project. The
 * constructor subscribes many model events, and every one of them funnels into TryRecalculate.
 * TryRecalculate defers requests while the lock is held and drops re-entrant ones. Recursive
 * counts walk the definitions of object instances and reuse counts per definition through the
 * caches of ComputationContext. The static ValidateModelLimits checks a whole project whose
 * document edition is Kind5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Experiments;
using Bindings;
using Definitions;
using Expressions2;
using Localization;
using Nodes;
using Schedules;
using Storage;
using Support;
using Tables;
using ValueProviders;
using LicenseManager = Schedules.LicenseManager;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Properties
{
    /// <summary>
    /// Checks a model against the size limits of the current license and notifies the project
    /// when limits are exceeded or when features of a higher edition are used.
    /// </summary>
    class ModelLimitMonitor
    {
        /// <summary>
        /// Each Max/PartnerMax pair feeds the None and Kind5 branches of the matching Get…Limit
        /// method, so editing one constant changes the limit for only one edition. The pairs hold
        /// equal values.
        /// </summary>
        private const int MaxSteps = 45;
        private const int PartnerMaxSteps = 45;
        private const int MaxObjectInstances = 30;
        private const int PartnerMaxObjectInstances = 30;
        private const int MaxObjectDefinitions = 5;
        private const int PartnerMaxObjectDefinitions = 5;
        private const int MaxLoggedResources = 15;
        private const int PartnerMaxLoggedResources = 15;
        /// <summary>
        /// There is no partner counterpart, because GetProjectTypeLimit has no Kind5 case. A Kind5
        /// license therefore falls into that method's default branch instead.
        /// </summary>
        private const int MaxTargets = 2;
        private const int MaxTableStates = 10;
        private const int PartnerMaxTableStates = 10;
        private const int MaxOutputTables = 3;
        private const int PartnerMaxOutputTables = 3;
        public const int MaxInstanceCount = 500;
        public const int MaxInstanceCountLimit = 500;
        private const int MaxDashboards = 5;
        private const int PartnerMaxDashboards = 5;

        /// <summary>
        /// This is the root of every recursive count and the source of all subscribed events. The
        /// Count… methods return 0 when it is null, but the constructor reads model.Context and
        /// subscribes to its events before any count runs.
        /// </summary>
        private readonly ObjectDefinition model;

        /// <summary>
        /// The license that specifies the limits.
        /// </summary>
        private readonly LicenseManager license;

        /// <summary>
        /// This is set only by Recalculate. It is true when any limit is exceeded, but for a model
        /// where IsDetachable() holds it reflects only the definition limit.
        /// </summary>
        private bool hasViolation;
        /// <summary>
        /// This is true whenever at least one target exists, whatever the license, because it is
        /// assigned as targetCount &gt; 0.
        /// </summary>
        private bool hasElementViolation;
        /// <summary>
        /// This is true when any table state, output table or logged resource exists, without
        /// comparing against a limit.
        /// </summary>
        private bool hasReferenceViolation;
        /// <summary>
        /// This is true when the coordinator reports at least one model or experiment dashboard,
        /// regardless of the license.
        /// </summary>
        private bool hasResourceViolation;
        /// <summary>
        /// This is true only when the step count exceeds the step limit. Unlike hasViolation, the
        /// detachable-model rule does not reset it.
        /// </summary>
        private bool hasObjectViolation;

        /// <summary>
        /// While a scope from AcquireRecalculationLock is active, TryRecalculate only sets
        /// recalculationPending. The callback passed to this counter replays that single pending
        /// request.
        /// </summary>
        private readonly NestingCounter recalculationLock;

        /// <summary>
        /// A recalculation was requested while locked; it is run again after unlocking.
        /// </summary>
        private bool recalculationPending;

        /// <summary>
        /// Marks that Recalculate is running. A TryRecalculate call made during that time, for
        /// example from an event raised while notifying the project, is dropped rather than marked
        /// pending.
        /// </summary>
        private readonly NestingCounter recalculationGuard = new NestingCounter(null);
        /// <summary>
        /// Private object identities used as the keys for PassivelyNotify. ClearNotifications
        /// passes the same two keys with a null message, so limit and feature messages are handled
        /// independently.
        /// </summary>
        private readonly object limitNotificationKey = new object();
        private readonly object featureNotificationKey = new object();

        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="ModelLimitMonitor"/> object for the given model.
        /// </summary>
        /// <param name="project">the definition of the model</param>
        public ModelLimitMonitor(ObjectDefinition project)
        {
            model = project;

            // The license is created once here and stored in a readonly field, so every later
            // limit check in this instance consults this same LicenseManager.
            license = LicenseManager.Create(model.Context);

            // The lock is created in the constructor rather than in a field initializer because
            // its callback refers to an instance method. C# field initializers cannot reference
            // this.
            recalculationLock = new NestingCounter(new Action(this.OnRecalculationUnlocked));

            // Overload resolution picks the OnModelChanged or OnModelItemRemoved overload whose
            // signature matches each delegate type. Every overload only calls
            // TryRecalculate(null), so the difference between "changed" and "removed" handlers
            // carries no different behavior.
            model.AddArrived(new EventHandler<ObjectDefinition.ElementRemovedEventArgs>(this.OnModelChanged));
            model.AddDeparted(new EventHandler<ObjectDefinition.ElementRemovedEventArgs>(this.OnModelItemRemoved));

            model.AddArrived(new EventHandler<ObjectDefinition.ProcessAddedEventArgs>(this.OnModelChanged));
            model.AddDeparted(new EventHandler<ObjectDefinition.ProcessAddedEventArgs>(this.OnModelItemRemoved));
            model.AddArrived(new EventHandler<ObjectDefinition.ElementInfoBase>(this.OnModelChanged));
            model.AddArrived(new EventHandler<ObjectDefinition.ElementAddedEventArgs>(this.OnModelChanged));

            model.AddAllocationChanged(new Action<IExportContext2>(this.OnModelChanged));

            model.AddAllocationChanged(new Action<BoundTable>(this.OnModelChanged));
            // The BoundTable entry-completed event is routed to the removal overload, which also
            // just requests a recalculation.
            model.AddEntryCompleted(new Action<BoundTable>(this.OnModelItemRemoved));

            model.AddResourceAdded(new Action<TableTarget>(this.OnModelChanged));
            model.AddResourceRemoved(new Action<TableTarget>(this.OnModelItemRemoved));

            model.AddTableStateAdded(new Action<StateVariableDefinition>(this.OnModelChanged));
            model.AddTableStateRemoved(new Action<StateVariableDefinition>(this.OnModelItemRemoved));

            model.AddArrived(new EventHandler<ObjectDefinition.ProcessSwapEventArgs>(this.OnModelChanged));

            model.AddArrived(new EventHandler<ObjectDefinition.ExperimentChangedArgs>(this.OnModelChanged));

            // Computes the flags and notifications for the model's state at construction. No lock
            // scope or guard scope exists yet, so this run is never deferred or dropped.
            TryRecalculate(null);
        }

        #endregion

        #region Property handlers

        /// <summary>
        /// Gets whether any limit is exceeded.
        /// </summary>
        public bool HasViolation()
        {
            // Holds the value from the last completed Recalculate. A request that was deferred
            // under the lock or dropped by the guard leaves it unchanged until the next run.
            return hasViolation;
        }

        /// <summary>
        /// Gets whether the model uses targets.
        /// </summary>
        public bool HasElementViolation()
        {
            // The name says violation, but the value only records that targets are used.
            // Recalculate combines it with the None edition just to choose a feature message.
            return hasElementViolation;
        }

        /// <summary>
        /// Gets whether the model uses table states, output tables or logged resources.
        /// </summary>
        public bool HasReferenceViolation()
        {
            return hasReferenceViolation;
        }

        /// <summary>
        /// Gets whether the model uses dashboards.
        /// </summary>
        public bool HasResourceViolation()
        {
            return hasResourceViolation;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The session argument is ignored. Any session change triggers a full recount of this
        /// model.
        /// </summary>
        public void OnObjectChanged(ModelSession y)
        {
            TryRecalculate(null);
        }

        public void OnObjectRemoved(ModelSession y)
        {
            TryRecalculate(null);
        }

        /// <summary>
        /// A supplied context shares its per-definition caches with the caller. Counts of instance
        /// definitions already stored in it are reused as they are, so a context reused after those
        /// definitions change gives stale totals.
        /// </summary>
        public void Refresh(ComputationContext context = null)
        {
            TryRecalculate(context);
        }

        #endregion

        #region Limits given the license

        /// <summary>
        /// Gets the maximum number of process steps allowed by the given license.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <returns>the maximum number of steps</returns>
        internal static int GetObjectCountLimit(LicenseManager y)
        {
            // None and Kind5 both yield 45. Every other edition yields int.MaxValue, which the
            // strict > comparison in Recalculate can never exceed. For example, 46 steps under
            // None is a violation, and 46 steps under another edition is not.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxSteps;
                case SourceKind.Kind5:
                    return PartnerMaxSteps;
                default:
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum number of object instances allowed by the given license.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <returns>the maximum number of object instances</returns>
        internal static int GetElementCountLimit(LicenseManager y)
        {
            // This follows the same edition switch as the step limit: 30 instances for None and
            // Kind5, and no effective limit otherwise.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxObjectInstances;
                case SourceKind.Kind5:
                    return PartnerMaxObjectInstances;
                default:
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum number of object definitions allowed by the given license.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <returns>the maximum number of object definitions</returns>
        internal static int GetMinimumCountLimit(LicenseManager y)
        {
            // Returns 5 definitions for None and Kind5, and int.MaxValue otherwise. The result is
            // compared with CountObjectDefinitions, which counts sessions across the whole
            // project.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxObjectDefinitions;
                case SourceKind.Kind5:
                    return PartnerMaxObjectDefinitions;
                default:
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum number of dashboards allowed.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <param name="project">the current project</param>
        /// <returns>the maximum number of dashboards</returns>
        internal static int GetProjectCountLimit(LicenseManager y, ProjectInfo project)
        {
            // None and Kind5 allow 5 dashboards. Other editions are unlimited unless
            // CanEditOrExtend is false and the project is not known to be saved under a paid
            // license.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxDashboards;
                case SourceKind.Kind5:
                    return PartnerMaxDashboards;
                default:
                    // `project?.IsSavedUnderPaidLicense() != true` is true when project is null, so a
                    // null project with this license state gives a limit of 0. Any single dashboard
                    // then counts as a violation.
                    if ((!y.CanEditOrExtend() && project?.IsSavedUnderPaidLicense() != true))
                        return 0;
                    // This is reached when CanEditOrExtend is true, or when the project reports
                    // IsSavedUnderPaidLicense as true.
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum number of logged resources allowed.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <param name="project">the current project</param>
        /// <returns>the maximum number of logged resources</returns>
        internal static int GetProjectElementLimit(LicenseManager y, ProjectInfo project)
        {
            // None and Kind5 allow 15 logged resources. Other editions drop to 0 only when all
            // three conditions on the next check fail together.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxLoggedResources;
                case SourceKind.Kind5:
                    return PartnerMaxLoggedResources;
                default:
                    // Any one of IsActive, AllowsExport or a paid-license save lifts the limit to
                    // int.MaxValue. Only when none holds does a single logged resource count as a
                    // violation.
                    if ((!y.IsActive() && !y.AllowsExport() && project?.IsSavedUnderPaidLicense() != true))
                        return 0;
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum number of targets allowed.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <param name="project">the current project</param>
        /// <returns>the maximum number of targets</returns>
        internal static int GetProjectTypeLimit(LicenseManager y, ProjectInfo project)
        {
            // Only None has a fixed limit of 2 targets. Kind5 and every other edition share the
            // default branch.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxTargets;
                default:
                    // With no active license and no paid-license save, the limit is 0, so one
                    // target already exceeds it. The null-conditional check also yields 0 for a
                    // null project.
                    if ((!y.IsActive() && project?.IsSavedUnderPaidLicense() != true))
                        return 0;
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum number of table states allowed.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <param name="project">the current project</param>
        /// <returns>the maximum number of table states</returns>
        internal static int GetProjectResourceLimit(LicenseManager y, ProjectInfo project)
        {
            // Table states follow the same pattern: 10 for None and Kind5, and otherwise unlimited
            // unless the CanUseFeatures and paid-save checks both fail.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxTableStates;
                case SourceKind.Kind5:
                    return PartnerMaxTableStates;
                default:
                    if ((!y.CanUseFeatures() && project?.IsSavedUnderPaidLicense() != true))
                        return 0;
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum number of output tables allowed.
        /// </summary>
        /// <param name="y">the license information</param>
        /// <param name="project">the current project</param>
        /// <returns>the maximum number of output tables</returns>
        internal static int GetProjectSecondaryLimit(LicenseManager y, ProjectInfo project)
        {
            // Output tables use the same CanUseFeatures condition as table states, but with a
            // limit of 3 for None and Kind5.
            switch (y.GetEdition())
            {
                case SourceKind.None:
                    return MaxOutputTables;
                case SourceKind.Kind5:
                    return PartnerMaxOutputTables;
                default:
                    if ((!y.CanUseFeatures() && project?.IsSavedUnderPaidLicense() != true))
                        return 0;
                    return int.MaxValue;
            }
        }
        #endregion

        /// <summary>
        /// Gets whether too many process steps are used.
        /// </summary>
        public bool HasObjectViolation()
        {
            // This is not affected by the IsDetachable() rule that narrows hasViolation.
            return hasObjectViolation;
        }

        private void TryRecalculate(ComputationContext context = null)
        {
            // The lock is checked before the guard, so a request made while locked is always
            // remembered. The context argument is discarded in that case, and the replay runs with
            // a fresh context.
            if (recalculationLock.IsActive)
            {
                recalculationPending = true;
                return;
            }

            // A re-entrant call is simply ignored, without setting recalculationPending. A model
            // change raised during Recalculate is therefore not recounted until some later
            // request.
            if (recalculationGuard.IsActive)
            {
                return;
            }

            // The using block ends the guard scope even if Recalculate throws. Without it, every
            // later request would be ignored.
            using (NestingCounter.CounterScope scope = recalculationGuard.CreateScope())
            {
                this.Recalculate(context);
            }
        }

        /// <summary>
        /// Locks recalculation until the returned scope is disposed.
        /// </summary>
        public NestingCounter.CounterScope AcquireRecalculationLock()
        {
            // The caller must dispose the returned scope. Until it is disposed, any number of
            // requests collapse into one pending recalculation.
            return recalculationLock.CreateScope();
        }

        private void OnRecalculationUnlocked()
        {
            // The flag is cleared before recalculating, so a new request raised during the replay
            // sets it afresh instead of being lost.
            if (recalculationPending)
            {
                recalculationPending = false;
                this.TryRecalculate(null);
            }
        }

        /// <summary>
        /// Gets the current project.
        /// </summary>
        private ProjectInfo CurrentProject
        {
            // This is null when the model has no coordinator or the coordinator has no project.
            // The license-dependent limits then treat the project as not saved under a paid
            // license.
            get { return model.Coordinator?.Project; }
        }

        /// <summary>
        /// Counts the model's contents, compares them with the license limits and notifies the project.
        /// </summary>
        private void Recalculate(ComputationContext context = null)
        {
            // A fresh context per run keeps per-definition counts from an earlier run out of this
            // one. A caller-supplied context is used as it is.
            if (context == null)
                context = new ComputationContext();

            // Each recursive count uses its own cache in the context because the six counters
            // measure different things. Definitions and dashboards are counted without recursion
            // or caching.
            int stepCount = this.CountSteps(context);
            int instanceCount = this.CountObjectInstances(context);
            int definitionCount = this.CountObjectDefinitions();
            int dashboardCount = this.CountDashboards();
            int loggedResourceCount = this.CountLoggedResources(context);
            int targetCount = this.CountTargets(context);
            int tableStateCount = this.CountTableStates(context);
            int outputTableCount = this.CountOutputTables(context);

            // CurrentProject is read again for each license-dependent limit rather than captured
            // once.
            hasObjectViolation = stepCount > GetObjectCountLimit(license);
            bool tooManyInstances = instanceCount > GetElementCountLimit(license);
            bool tooManyDefinitions = definitionCount > GetMinimumCountLimit(license);

            bool tooManyDashboards = dashboardCount > GetProjectCountLimit(license, CurrentProject);
            bool tooManyLoggedResources = loggedResourceCount > GetProjectElementLimit(license, CurrentProject);
            bool tooManyTargets = targetCount > GetProjectTypeLimit(license, CurrentProject);
            bool tooManyTableStates = tableStateCount > GetProjectResourceLimit(license, CurrentProject);
            bool tooManyOutputTables = outputTableCount > GetProjectSecondaryLimit(license, CurrentProject);

            // This is true only when some child of the model is referenced, the license does not
            // allow custom objects, and the license's expiration message is null or empty.
            bool notUsingStandardLibrary =
                !model.AllChildrenUnreferenced() &&
                !license.AllowsCustomObjects() &&
                string.IsNullOrEmpty(license.ExpirationMessage);

            hasViolation = hasObjectViolation || tooManyInstances || tooManyDefinitions || tooManyDashboards || tooManyLoggedResources || tooManyTargets || tooManyTableStates || tooManyOutputTables || notUsingStandardLibrary;

            // For a model where IsDetachable() holds, only the definition limit counts, and every other
            // violation above is discarded.
            if (model.IsDetachable())
                hasViolation = tooManyDefinitions;

            // These three usage flags depend only on counts being non-zero, never on the license
            // or its limits.
            hasResourceViolation = dashboardCount > 0;

            hasReferenceViolation = tableStateCount > 0 || outputTableCount > 0 || loggedResourceCount > 0;

            hasElementViolation = targetCount > 0;

            // Without a reachable project, the flags update but no notification is sent and
            // RefreshModelLimits is not called.
            if (model.Coordinator != null && model.Coordinator.Project != null)
            {
                string message = null;
                // In Recalculate these stay true and null on every path and are passed unchanged
                // to PassivelyNotify.
                bool showNotification = true;
                Action<object> action = null;
                // When there is no violation, message stays null. That is the same value
                // ClearNotifications passes for this key.
                if (hasViolation)
                {
                    List<string> items = new List<string>();
                    if (hasObjectViolation)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManySteps(), stepCount, GetObjectCountLimit(license)));
                    if (tooManyInstances)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManyObjectInstances(), instanceCount, GetElementCountLimit(license)));
                    if (tooManyDefinitions)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManyObjectDefinitions(), definitionCount, GetMinimumCountLimit(license)));
                    if (tooManyDashboards)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManyDashboards(), dashboardCount, GetProjectCountLimit(license, CurrentProject)));
                    if (tooManyLoggedResources)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManyLoggedResources(), loggedResourceCount, GetProjectElementLimit(license, CurrentProject)));
                    if (tooManyTargets)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManyTargets(), targetCount, GetProjectTypeLimit(license, CurrentProject)));
                    if (tooManyTableStates)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManyTableStates(), tableStateCount, GetProjectResourceLimit(license, CurrentProject)));
                    if (tooManyOutputTables)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsTooManyOutputTables(), outputTableCount, GetProjectSecondaryLimit(license, CurrentProject)));
                    if (notUsingStandardLibrary)
                        items.Add(string.Format(ResourceStrings.RuntimeLimitsNotUsingStandardLibraryOrExpressOrNoProcesses(), model.ListReferencedChildNames()));

                    // The label checks run in order, so the Kind5 label overrides the
                    // internal-document label when both apply.
                    string finalLabel = ResourceStrings.RuntimeLimitsExceeded();
                    if (model.Coordinator.Project.IsInternalDocument())
                        finalLabel = ResourceStrings.RuntimeLimitsExceededWithInternalDocument();
                    if (license.GetEdition() == SourceKind.Kind5)
                        finalLabel = ResourceStrings.RuntimeLimitsExceededPartner();

                    // The items are joined with ", " and substituted as the single argument of the
                    // chosen label.
                    message = string.Format(finalLabel, string.Join(", ", items.ToArray()));
                }
                // This is called on every recalculation, including with a null message.
                model.Coordinator?.Project?.PassivelyNotify(limitNotificationKey, message, showNotification, action);

                string featureMessage = null;
                // Only one feature message is chosen, with targets first, then table states,
                // output tables or logged resources, then dashboards. Any edition other than None
                // gets a null message. For example, under None a model with one target and two
                // table states reports only the first message.
                if (hasElementViolation && license.GetEdition() == SourceKind.None)
                    featureMessage = ResourceStrings.RuntimeLimitsUsingEnterpriseOrRpsFeatures();
                else if (hasReferenceViolation && license.GetEdition() == SourceKind.None)
                    featureMessage = ResourceStrings.RuntimeLimitsUsingProfessionalFeatures();
                else if (hasResourceViolation && license.GetEdition() == SourceKind.None)
                    featureMessage = ResourceStrings.RuntimeLimitsUsingTeamFeatures();

                model.Coordinator?.Project?.PassivelyNotify(featureNotificationKey, featureMessage, showNotification, null);
                // The project receives the same context, whose caches now hold the counts of the
                // instance definitions visited during this run.
                model.Coordinator?.Project?.RefreshModelLimits(model, context);
            }
        }

        /// <summary>
        /// Clears the notifications of this monitor.
        /// </summary>
        public void ClearNotifications()
        {
            // This leaves the flags untouched. The next recalculation posts the messages again if
            // they still apply.
            model.Coordinator?.Project?.PassivelyNotify(limitNotificationKey, null, true, null);
            model.Coordinator?.Project?.PassivelyNotify(featureNotificationKey, null, true, null);
        }

        /// <summary>
        /// Requests a recalculation of the counts.
        /// </summary>
        public void RequestRecalculation()
        {
            this.TryRecalculate(null);
        }

        /// <summary>
        /// Returns an object containing the current counts.
        /// </summary>
        public Dimensions CreateSnapshot()
        {
            // Each count runs with a null context, so each builds its own dictionary. The snapshot
            // is computed fresh, bypasses the lock and guard, and does not depend on the stored
            // flags.
            return new Dimensions
            {
                Width = CountSteps(null),
                Height = CountObjectInstances(null),
                Depth = CountLoggedResources(null),
                Layer = CountTargets(null)
            };
        }

        /// <summary>
        /// Counts the items of the given definition plus those of the definitions of its object instances.
        /// </summary>
        private static int CountRecursive(ObjectDefinition y, Func<ObjectDefinition, int> counter, Dictionary<ObjectDefinition, int> objdefToCount)
        {
            // The root's own count comes from counter, and each instance adds the full recursive
            // count of its definition. For example, a root with 3 steps and two instances of
            // definition D, which has 4 steps, gives 3 + 4 + 4 = 11. D is computed once and the
            // second instance reads the cache.
            int count = counter.Invoke(y);
            if (objdefToCount == null)
                objdefToCount = new Dictionary<ObjectDefinition, int>();
            foreach (IExportContext2 instance in y.ModelObjects)
            {
                count = AddChildCount(counter, objdefToCount, count, instance);
            }
            return count;
        }

        /// <summary>
        /// Adds the count of the definition of the given instance, using the cache where possible.
        /// </summary>
        private static int AddChildCount(Func<ObjectDefinition, int> counter, Dictionary<ObjectDefinition, int> objDefToCount, int count, IExportContext2 instance)
        {
            // An instance whose definition is not an ObjectDefinition makes this cast throw
            // InvalidCastException.
            ObjectDefinition instanceObjDef = (ObjectDefinition)instance.definition;
            if (!objDefToCount.TryGetValue(instanceObjDef, out int childCount))
            {
                childCount = CountRecursive(instanceObjDef, counter, objDefToCount);
                // The count is stored only after the whole subtree has been counted, and the root
                // definition itself is never stored. Each distinct instance definition is
                // therefore computed once per dictionary.
                objDefToCount[instanceObjDef] = childCount;
            }
            count += childCount;
            return count;
        }

        /// <summary>
        /// Counts the steps of the processes of the given definition.
        /// </summary>
        private static int CountStepsIn(ObjectDefinition y)
        {
            int count = 0;
            foreach (ProcessElement process in y.Processes)
            {
                // A process counts only when it has a non-null Parent and all three IsOwnIdIn…Set
                // checks return false. A null Parent makes each comparison null == false, which is
                // false, so such a process is skipped.
                if (process.Parent?.IsOwnIdInFirstSet() == false && process.Parent?.IsOwnIdInSecondSet() == false && process.Parent?.IsOwnIdInThirdSet() == false)
                    count += process.GetSteps().Count - 2;
            }

            return count;
        }

        private int CountSteps(ComputationContext context = null)
        {
            if (model == null) return 0;

            // Step counts are cached in the context's GetConnectionCache dictionary.
            return CountRecursive(model, StepCounter, context?.GetConnectionCache());
        }

        /// <summary>
        /// Counts the object instances of the given definition.
        /// </summary>
        private static int CountObjectInstancesIn(ObjectDefinition y)
        {
            int count = 0;
            // Every model object counts once, plus each facility node without a parent object. For
            // example, 4 objects, 2 root nodes and 1 child node give 6.
            count += y.ModelObjects.Count;
            foreach (FacilityNode node in y.FacilityNodes)
            {
                if (node.ParentObject == null)
                    count = count + 1;
            }
            return count;
        }

        private int CountObjectInstances(ComputationContext context = null)
        {
            if (model == null) return 0;
            return CountRecursive(model, InstanceCounter, context?.GetLinkedCache());
        }

        private int CountObjectDefinitions()
        {
            int count = 0;
            // This counts sessions across the whole project, not instances inside this model.
            // Without a coordinator and project it returns 0, so the definition limit cannot be
            // exceeded then.
            if (model != null && model.Coordinator != null && model.Coordinator.Project != null)
            {
                // Definitions for which IsDetachable() holds are excluded from this count.
                count = Enumerable.Count<ModelSession>(model.Coordinator.Project.Sessions,
                    session => !session.GetObjectDefinition().IsDetachable());
            }
            return count;
        }

        private int CountDashboards()
        {
            if (model != null && model.Coordinator != null)
            {
                // The total comes from the coordinator's two dashboard result sinks, so it
                // reflects the coordinator rather than the contents of this definition.
                return
                    model.Coordinator.GetResultSink(ModelSession.ResultsCategory.ModelDashboards).GetDataCount() +
                    model.Coordinator.GetResultSink(ModelSession.ResultsCategory.ExperimentDashboards).GetDataCount();
            }
            return 0;
        }

        private static int CountLoggedResourcesIn(ObjectDefinition y)
        {
            // An instance or facility node counts only when its log-resource-usage property holds
            // true and its definition has ResourceLogic set. Facility nodes are cast to
            // IExportContext2 to read that property.
            return
                Enumerable.Count<IExportContext2>(y.ModelObjects, instance =>
                   instance.GetLogResourceUsageProperty().HasTrueValue() && ((ObjectDefinition)instance.definition).ResourceLogic) +
                Enumerable.Count<FacilityNode>(y.FacilityNodes, node =>
                   ((IExportContext2)node).GetLogResourceUsageProperty().HasTrueValue() && ((ObjectDefinition)node.definition).ResourceLogic);
        }

        private int CountLoggedResources(ComputationContext context = null)
        {
            if (model == null) return 0;
            return CountRecursive(model, LoggedResourceCounter, context?.GetGroupCache());
        }

        private static int CountTargetsIn(ObjectDefinition y)
        {
            int count = 0;
            // Sums the targets of the model behind every table returned by GetScheduleHelper.
            foreach (BoundTable table in y.GetScheduleHelper())
                count += table.GetModel().GetTargets().Count;
            return count;
        }

        private int CountTargets(ComputationContext context = null)
        {
            if (model == null) return 0;
            return CountRecursive(model, TargetCounter, context?.GetFixedCache());
        }

        private static int CountTableStatesIn(ObjectDefinition y)
        {
            int count = 0;
            // Sums GetStateCount over the same tables that the target count visits.
            foreach (BoundTable table in y.GetScheduleHelper())
                count += table.GetModel().GetStateCount();
            return count;
        }

        private int CountTableStates(ComputationContext context = null)
        {
            if (model == null) return 0;
            return CountRecursive(model, TableStateCounter, context?.GetUnlinkedCache());
        }

        private static int CountOutputTablesIn(ObjectDefinition y)
        {
            int count = 0;
            foreach (BoundTable table in y.GetScheduleHelper())
                count += table.GetModel().IsInputTable() == false ? 1 : 0;
            return count;
        }

        private int CountOutputTables(ComputationContext context = null)
        {
            if (model == null) return 0;
            return CountRecursive(model, OutputTableCounter, context?.GetNonResourceCache());
        }

        /// <summary>
        /// Gets whether a partner project exceeds the limits for the current license.
        /// </summary>
        /// <param name="y">the current project</param>
        /// <param name="error">the error message</param>
        /// <returns>whether the project exceeds the limits</returns>
        internal static bool ValidateModelLimits(ProjectInfo y, out string error)
        {
            // The check runs only for a Kind5 document opened under a license whose edition is
            // neither Kind5 nor Kind6. It uses the None constants, which equal the partner ones,
            // and the || chain stops at the first exceeded count.
            if (y.GetDocumentEdition() == SourceKind.Kind5 && y.GetLicenseManager().GetEdition() != SourceKind.Kind5
                && y.GetLicenseManager().GetEdition() != SourceKind.Kind6)
            {
                // This uses every session's count, including those IsDetachable() would exclude in
                // CountObjectDefinitions.
                if (y.Sessions.Count > MaxObjectDefinitions ||
                    y.Sessions.Exists(session => session.GetObjectDefinition().GetConfiguration().CountObjectInstances(null) > MaxObjectInstances) ||
                    y.Sessions.Exists(session => session.GetObjectDefinition().GetConfiguration().CountSteps(null) > MaxSteps) ||
                    y.Sessions.Exists(session => session.GetObjectDefinition().GetConfiguration().CountDashboards() > MaxDashboards) ||
                    y.Sessions.Exists(session => session.GetObjectDefinition().GetConfiguration().CountLoggedResources(null) > MaxLoggedResources) ||
                    y.Sessions.Exists(session => session.GetObjectDefinition().GetConfiguration().CountTableStates(null) > MaxTableStates) ||
                    y.Sessions.Exists(session => session.GetObjectDefinition().GetConfiguration().CountOutputTables(null) > MaxOutputTables))
                {
                    // A return value of true means the project exceeds the limits. Callers treat
                    // true as failure, with the error text in error.
                    error = ResourceStrings.ErrorLoadPartnerProjectThatBlowLimits();
                    return true;
                }
            }

            // C# requires the out parameter to be assigned on every path, so it is set to null
            // here when the project passes.
            error = null;
            return false;
        }

        /// <summary>
        /// Each delegate is created once and passed to CountRecursive as the per-definition
        /// counting function for one kind of count.
        /// </summary>
        private static readonly Func<ObjectDefinition, int> StepCounter = new Func<ObjectDefinition, int>(CountStepsIn);
        private static readonly Func<ObjectDefinition, int> InstanceCounter = new Func<ObjectDefinition, int>(CountObjectInstancesIn);
        private static readonly Func<ObjectDefinition, int> LoggedResourceCounter = new Func<ObjectDefinition, int>(CountLoggedResourcesIn);
        private static readonly Func<ObjectDefinition, int> TargetCounter = new Func<ObjectDefinition, int>(CountTargetsIn);
        private static readonly Func<ObjectDefinition, int> TableStateCounter = new Func<ObjectDefinition, int>(CountTableStatesIn);
        private static readonly Func<ObjectDefinition, int> OutputTableCounter = new Func<ObjectDefinition, int>(CountOutputTablesIn);

        /// <summary>
        /// This handler and every one below ignore their arguments and call TryRecalculate(null).
        /// An event fired inside a locked scope therefore only marks the request pending.
        /// </summary>
        private void OnModelChanged(object sender, ObjectDefinition.ElementRemovedEventArgs y)
        {
            TryRecalculate(null);
        }

        private void OnModelItemRemoved(object sender, ObjectDefinition.ElementRemovedEventArgs y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(object sender, ObjectDefinition.ProcessAddedEventArgs y)
        {
            TryRecalculate(null);
        }

        private void OnModelItemRemoved(object sender, ObjectDefinition.ProcessAddedEventArgs y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(object sender, ObjectDefinition.ElementInfoBase y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(object sender, ObjectDefinition.ElementAddedEventArgs y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(IExportContext2 y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(BoundTable y)
        {
            TryRecalculate(null);
        }

        private void OnModelItemRemoved(BoundTable y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(TableTarget y)
        {
            TryRecalculate(null);
        }

        private void OnModelItemRemoved(TableTarget y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(StateVariableDefinition y)
        {
            TryRecalculate(null);
        }

        private void OnModelItemRemoved(StateVariableDefinition y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(object sender, ObjectDefinition.ProcessSwapEventArgs y)
        {
            TryRecalculate(null);
        }

        private void OnModelChanged(object sender, ObjectDefinition.ExperimentChangedArgs y)
        {
            TryRecalculate(null);
        }

        /// <summary>
        /// Caches the counts per object definition during one recalculation.
        /// </summary>
        public class ComputationContext
        {
            /// <summary>
            /// One dictionary exists per recursive count, and none is ever cleared. Cached values
            /// live as long as the context, which lets Recalculate and RefreshModelLimits share
            /// them within one run.
            /// </summary>
            private readonly Dictionary<ObjectDefinition, int> connectionCache = new Dictionary<ObjectDefinition, int>();
            private readonly Dictionary<ObjectDefinition, int> linkedCache = new Dictionary<ObjectDefinition, int>();
            private readonly Dictionary<ObjectDefinition, int> groupCache = new Dictionary<ObjectDefinition, int>();
            private readonly Dictionary<ObjectDefinition, int> fixedCache = new Dictionary<ObjectDefinition, int>();
            private readonly Dictionary<ObjectDefinition, int> unlinkedCache = new Dictionary<ObjectDefinition, int>();
            private readonly Dictionary<ObjectDefinition, int> nonResourceCache = new Dictionary<ObjectDefinition, int>();

            /// <summary>
            /// Gets the step count for each object definition.
            /// </summary>
            public Dictionary<ObjectDefinition, int> GetConnectionCache()
            {
                // Read by CountSteps.
                return connectionCache;
            }

            /// <summary>
            /// Gets the object instance count for each object definition.
            /// </summary>
            public Dictionary<ObjectDefinition, int> GetLinkedCache()
            {
                // Read by CountObjectInstances.
                return linkedCache;
            }

            /// <summary>
            /// Gets the logged resource count for each object definition.
            /// </summary>
            public Dictionary<ObjectDefinition, int> GetGroupCache()
            {
                // Read by CountLoggedResources.
                return groupCache;
            }

            /// <summary>
            /// Gets the target count for each object definition.
            /// </summary>
            public Dictionary<ObjectDefinition, int> GetFixedCache()
            {
                // Read by CountTargets.
                return fixedCache;
            }

            /// <summary>
            /// Gets the table state count for each object definition.
            /// </summary>
            public Dictionary<ObjectDefinition, int> GetUnlinkedCache()
            {
                // Read by CountTableStates.
                return unlinkedCache;
            }

            /// <summary>
            /// Gets the output table count for each object definition.
            /// </summary>
            public Dictionary<ObjectDefinition, int> GetNonResourceCache()
            {
                // Read by CountOutputTables.
                return nonResourceCache;
            }
        }
    }
}
