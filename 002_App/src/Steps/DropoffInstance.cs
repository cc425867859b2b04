/*
 * Runs a Dropoff step. It resolves a transporter, picks a node, looks for a rider in the
 * transporter's queue and, when nothing stops it, hands an unloading token to the transporter.
 * BindToPropertyInstances must run before Execute, because every getter returns a field that is
 * set only there. GetPropertyForLoad, DoVersionUpgrade and LoadOldDefaultValuesForLoadFrom let
 * older model files load: legacy property names are mapped onto the current properties, and old
 * values and defaults are rewritten. On every failure the token leaves by the alternate exit. A
 * successful dropoff completes the primary exit on the rider's transferred event.
 */
using System;
using System.Diagnostics;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using ComponentExtensions;
using Constraints;
using Hosting;
using Localization;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Storage;
using ValueProviders;
using Xml;
using LogExpressions;
using ItemSelectionValue = Definitions.ItemSelectionValue;

namespace Steps
{
    /// <summary>
    /// Represents an instance of a step that drops off a rider from a transporter at a node.
    /// </summary>
    internal class DropoffInstance : Definitions.SeededDefinitionBase<DropoffStepDefinition>
    {
        /// <summary>
        /// The five property fields are filled only by BindToPropertyInstances, and the `as` casts
        /// there leave a field null when the property found has another type.
        /// </summary>
        private EnumGridProperty _transporterType;
        private LogExpressions.ElementPropertyInstance _transporterObject;
        private ItemSelectionValue _nodeName;
        private NumericExpression _unloadTime;
        private EnumGridProperty _failIfBlocked;

        /// <summary>
        /// Constructs the DropoffInstance.
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="services"></param>
        public DropoffInstance(string elementName, ServiceContainer services) :
            base(elementName, services)
        {}

        /// <summary>
        /// Called by the framework to bind to the indexers created in the constructor.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            // Each lookup matches the property by its exact name. The fields are set before the
            // base binding runs.
            _transporterType = propertyGroup.Find(p => p.Name == "TransporterType", FactoryFlag.Flag0) as EnumGridProperty;
            _transporterObject = propertyGroup.Find(p => p.Name == "TransporterObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            _nodeName = propertyGroup.Find(p => p.Name == "NodeName", FactoryFlag.Flag0) as ItemSelectionValue;
            _unloadTime = propertyGroup.Find(p => p.Name == "UnloadTime", FactoryFlag.Flag0) as NumericExpression;
            _failIfBlocked = propertyGroup.Find(p => p.Name == "FailIfBlocked", FactoryFlag.Flag0) as EnumGridProperty;
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetTransporterType()
        {
            return _transporterType;
        }

        public LogExpressions.ElementPropertyInstance GetTransporterObject()
        {
            return _transporterObject;
        }

        public ItemSelectionValue GetNodeName()
        {
            return _nodeName;
        }

        public NumericExpression GetUnloadTime()
        {
            return _unloadTime;
        }

        public EnumGridProperty GetFailIfBlocked()
        {
            return _failIfBlocked;
        }

        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext loader)
        {
            // Legacy names are routed to FailIfBlocked. "BlockedAction" is routed only for files
            // older than version 26, and "FailConditionType" only for files older than 30. For
            // example, a version 28 file with "FailConditionType" gets FailIfBlocked, while
            // "BlockedAction" in that same file falls through to the base lookup.
            if (loader.GetFileVersion() < 26 && StringExtensions.IsSameIgnoreCaseAlt(name, "BlockedAction"))
                return GetFailIfBlocked();
            if (loader.GetFileVersion() < 30 && StringExtensions.IsSameIgnoreCaseAlt(name, "FailConditionType"))
                return GetFailIfBlocked();
            return base.GetPropertyForLoad(name, loader);
        }

        /// <summary>
        /// Support backwards version compatibility when loading older style models.
        /// </summary>
        /// <param name="version"></param>
        public override void DoVersionUpgrade(XmlReadContext version)
        {
            // At most one upgrade branch runs, and each returns without calling the base upgrade.
            // Only files of version 30 or later reach base.DoVersionUpgrade. A version 25 value of
            // "fail" becomes "True", because the comparison ignores case.
            if (version.GetFileVersion() < 26)
            {
                try
                {
                    if (string.Equals(GetFailIfBlocked().StringValue, "FAIL", StringComparison.OrdinalIgnoreCase))
                        GetFailIfBlocked().Expression = "True";
                }
                catch (Exception ex)
                {
                    // Any exception is written to the trace and swallowed, so loading continues
                    // with the value left as it was.
                    Trace.TraceError("Exception doing version upgrade for dropoff step. Message " +
                                     ex.Message +
                                     ", Stack trace: " +
                                     ex.StackTrace);
                }
                return;
            }
            // Files from version 26 to 29 stored "TRANSFERBLOCKED" where the current property
            // expects a true expression.
            if (version.GetFileVersion() < 30)
            {
                try
                {
                    if (string.Equals(GetFailIfBlocked().StringValue, "TRANSFERBLOCKED", StringComparison.OrdinalIgnoreCase))
                        GetFailIfBlocked().Expression = "True";
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception doing version upgrade for dropoff step. Message " +
                                     ex.Message +
                                     ", Stack trace: " +
                                     ex.StackTrace);
                }
                return;
            }
            base.DoVersionUpgrade(version);
        }

        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext loader)
        {
            // Files older than version 72 get ParentObject as their transporter type before the
            // base defaults load.
            if (loader.GetFileVersion() < 72)
            {
                GetTransporterType().Expression = ResourceType.ParentObject.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(loader);
        }

        /// <summary>
        /// Drops off a rider of the transporter at the given node, or at the transporter's current node.
        /// </summary>
        /// <param name="token"></param>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // If no transporter resolves, the node and rider logic is skipped and the token leaves
            // by the primary exit at the end of the method.
            var transporter = ElementResolver.ResolveElementFromPropertyValue<TransporterRunSpace>(token, GetTransporterType(), GetTransporterObject(), false, false);
            if (transporter != null)
            {
                // An explicit NodeName wins. Otherwise the transporter's current node is used, and
                // if there is neither, the step traces the problem and takes the alternate exit.
                var nodeName = ElementResolver.ResolveSpecificElement<TransferNode>(token, GetNodeName(), false, false);
                if (nodeName == null)
                {
                    if (transporter.CurrentNode != null)
                    {
                        nodeName = transporter.CurrentNode;
                    }
                    else
                    {
                        if (token.TraceFlag)
                        {
                            var msg = string.Format(ResourceStrings.TraceDropoffStepDropoffFailedUnableToDetermineNodeLocation(), transporter.HierarchicalName);
                            token.traceMethod(token, ScopeKind.Scope0, msg);
                        }
                        AlternateExit.Execute(token, false);
                        return;
                    }
                }

                // The first entry in queue order that is not reversed and whose destination is
                // this node or is unset becomes the rider. Later matches are ignored.
                TravelingEntity rider = null;
                // Look for a rider that is destined for the node
                using (var enumerator = transporter.ShouldReportStatistics().EntryQueue().GetItemQueue().CreateEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var candidate = enumerator.Current.GetItem();
                        if (candidate.IsReversed()) continue;
                        // The object casts force a reference comparison, so only the same node
                        // instance matches.
                        if ((object)candidate.DestinationNode == (object)nodeName || candidate.DestinationNode == null)
                        {
                            rider = candidate;
                            break;
                        }
                    }
                }

                if (rider == null)
                {
                    if (token.TraceFlag)
                    {
                        var msg = string.Format(ResourceStrings.TraceDropoffStepDropoffFailedNoEligibleDropoffRequests(),
                            transporter.HierarchicalName, nodeName.HierarchicalName);
                        token.traceMethod(token, ScopeKind.Scope0, msg);
                    }
                    AlternateExit.Execute(token, false);
                    return;
                }

                // A station is looked up only for nodes that use the default cost center. If the
                // station balks, the step completes the primary exit and the station takes the
                // rider in directly, so there is no unload delay.
                var station = nodeName.UsesDefaultCostCenter() ? nodeName.GetNodeInput().ResolveQueueSource(true, false) : null;
                if (station != null && station.ShouldBalk(token, rider))
                {
                    PrimaryExit.Complete(token, rider.GetTransferredEvent());
                    station.CompleteTransferIn(rider);
                    return;
                }

                // FailIfBlocked is evaluated as a number, and any value above zero enables the
                // blocked check.
                if ((double)GetFailIfBlocked().Evaluate(token, token.ParentRunSpace) > 0d)
                {
                    // The blocked test depends on the node kind. For default cost center nodes it
                    // is the node input not being ready for the rider; for other nodes it is the
                    // result of CanEnter.
                    if (nodeName.UsesDefaultCostCenter() ? !nodeName.GetNodeInput().IsReadyFor(rider) : nodeName.CanEnter(rider))
                    {
                        if (token.TraceFlag)
                        {
                            var blockedMsg = string.Format(ResourceStrings.TraceDropoffStepDropoffIsBlocked(),
                                rider.HierarchicalName, nodeName.HierarchicalName);
                            var failedMsg = string.Format(ResourceStrings.TraceDropoffStepDropoffFailed(),
                                transporter.HierarchicalName, nodeName.HierarchicalName);
                            token.traceMethod(token, ScopeKind.Scope0, blockedMsg);
                            token.traceMethod(token, ScopeKind.Scope0, failedMsg);
                        }
                        // Only when the node input uses Block logic does its queue source take the
                        // rider in before the token leaves by the alternate exit.
                        if (nodeName.UsesDefaultCostCenter() && nodeName.GetNodeInput().GetLogicType() == NodeInputLogicType.Block)
                        {
                            station = nodeName.GetNodeInput().GetQueueSource();
                            station.CompleteTransferIn(rider);
                        }
                        AlternateExit.Execute(token, false);
                        return;
                    }
                }

                if (token.TraceFlag)
                {
                    var msg = string.Format(ResourceStrings.TraceDropoffStepDroppingOffRider(),
                        transporter.HierarchicalName, rider.HierarchicalName, nodeName.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }

                // A hit breakpoint ends Execute here, before the rider gets the token or any
                // unload starts.
                if ((nodeName.ElementDefinition as FacilityNode).CheckBreakpoint(token, token.ParentRunSpace))
                    return;

                rider.AddToken(token);
                double unloadTime;
                // The unload time is evaluated in a pooled run space built from the rider and the
                // transporter. The using block gives that run space back as soon as the value is
                // read.
                using (var runSpace = ((ElementRunSpace)token).GetRunContext().GetTokenRunSpacePool().Acquire(rider, transporter, token.ParentRunSpace, null))
                {
                    unloadTime = (double)GetUnloadTime().Evaluate(runSpace, token.ParentRunSpace);
                }
                if (unloadTime < 0d)
                {
                    // The error text carries the time scaled to display units, the unit name and
                    // the property's display name.
                    ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorNegativeValueException(),
                        ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(unloadTime, UnitType.Time).ToString(),
                        ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time) + " ",
                        GetUnloadTime().GetDisplayName()));
                }
                // The delay is traced only when it is strictly positive. The end time shown is the
                // current hours plus the unload time before scaling, so 2.0 h plus 0.5 h is shown
                // as 2.5 h scaled to display units.
                if (token.TraceFlag && unloadTime > double.Epsilon)
                {
                    var msg = string.Format(ResourceStrings.TraceDropoffStepDelayingForUnloadTime(),
                        rider.HierarchicalName,
                        ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(unloadTime, UnitType.Time),
                        ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time),
                        ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(token.GetModelContext().CurrentHours() + unloadTime, UnitType.Time));
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }
                // The primary exit completes on the rider's transferred event. The transporter
                // then receives a rented token in the Unloading state that carries this token, the
                // transporter, the rider, the node and the unload time.
                PrimaryExit.Complete(token, rider.GetTransferredEvent());
                var transporterToken = ((ElementRunSpace)token).GetRunContext().GetTokenPool()
                    .Rent(TransporterToken.TokenState.Unloading, token, transporter, rider, nodeName, unloadTime);
                transporter.BeginNodeTransfer(transporterToken);
                return;
            }
            // Reached only when no transporter resolved.
            PrimaryExit.Execute(token, false);
        }
    }
}
