/*
 * Defines two run-time steps: one resumes suspended model elements, and the other asks a
 * transporter to pick up an entity, together with the definition that declares the second step's
 * properties. The resume step reads its own bound properties once, then reads each row of its
 * ResumeActions group. For each entry it resolves a process, an object, a flow regulator or a
 * batch logic element, resumes it, and then sends the token out of the primary exit. The ride step
 * checks the token's associated entity and resolves one transporter or a transporter list. It
 * queues a pickup request at the entity's current node, scores the eligible transporters and
 * accepts the first one in the order set by the reservation method; if none is eligible, it passes
 * the request to the parent. In both steps, BindToPropertyInstances must run before the getters
 * are used, and the version hooks map older saved values onto the current properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using App.Inventory;
using Bindings;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using ModelHelpers;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using Scheduling;
using Storage;
using Tables;
using Textures;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Reservations {
	/// <summary>
	/// Holds the property instances that Execute reads at run time. Each field is set only by its
	/// private setter during binding and stays null until then.
	/// </summary>
	internal class ResumeStep2 : SeededDefinitionBase<ResumeStep> {
		private EnumGridProperty resumeTypeProperty;
		private ElementPropertyInstance processNameProperty;
		private NumericExpression tokenMatchConditionProperty;
		private EnumGridProperty objectTypeProperty;
		private ElementPropertyInstance objectProperty;
		private ElementPropertyInstance flowRegulatorNameProperty;
		private ElementPropertyInstance batchLogicNameProperty;
		private RepeatGroup resumeActionsProperty;
		public ResumeStep2(string name, ServiceContainer services) : base(name, services) {
		}
		/// <summary>
		/// Each property is found by an exact, case-sensitive name match and cast with 'as', so a
		/// missing name or a different runtime type leaves that field null. The matching getter
		/// then returns null, and Execute would fail on it. The base binding runs after all fields
		/// are assigned.
		/// </summary>
		protected override void BindToPropertyInstances() {
			SetResumeTypeProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "ResumeType"), FactoryFlag.Flag0) as EnumGridProperty);
			SetProcessNameProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "ProcessName"), FactoryFlag.Flag0) as ElementPropertyInstance);
			SetTokenMatchConditionProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "TokenMatchCondition"), FactoryFlag.Flag0) as NumericExpression);
			SetObjectTypeProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "ObjectType"), FactoryFlag.Flag0) as EnumGridProperty);
			SetObjectProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "Object"), FactoryFlag.Flag0) as ElementPropertyInstance);
			SetFlowRegulatorNameProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "FlowRegulatorName"), FactoryFlag.Flag0) as ElementPropertyInstance);
			SetBatchLogicNameProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "BatchLogicName"), FactoryFlag.Flag0) as ElementPropertyInstance);
			SetResumeActionsProperty(propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "ResumeActions"), FactoryFlag.Flag0) as RepeatGroup);
			base.BindToPropertyInstances();
		}
		/// <summary>
		/// The getters are methods, not C# properties; each returns the bound instance or null.
		/// </summary>
		public EnumGridProperty ResumeTypeProperty() {
			return resumeTypeProperty;
		}
		private void SetResumeTypeProperty(EnumGridProperty value) {
			resumeTypeProperty = value;
		}
		public ElementPropertyInstance ProcessNameProperty() {
			return processNameProperty;
		}
		private void SetProcessNameProperty(ElementPropertyInstance value) {
			processNameProperty = value;
		}
		public NumericExpression TokenMatchConditionProperty() {
			return tokenMatchConditionProperty;
		}
		private void SetTokenMatchConditionProperty(NumericExpression value) {
			tokenMatchConditionProperty = value;
		}
		public EnumGridProperty ObjectTypeProperty() {
			return objectTypeProperty;
		}
		private void SetObjectTypeProperty(EnumGridProperty value) {
			objectTypeProperty = value;
		}
		public ElementPropertyInstance ObjectProperty() {
			return objectProperty;
		}
		private void SetObjectProperty(ElementPropertyInstance value) {
			objectProperty = value;
		}
		public ElementPropertyInstance FlowRegulatorNameProperty() {
			return flowRegulatorNameProperty;
		}
		private void SetFlowRegulatorNameProperty(ElementPropertyInstance value) {
			flowRegulatorNameProperty = value;
		}
		public ElementPropertyInstance BatchLogicNameProperty() {
			return batchLogicNameProperty;
		}
		private void SetBatchLogicNameProperty(ElementPropertyInstance value) {
			batchLogicNameProperty = value;
		}
		public RepeatGroup ResumeActionsProperty() {
			return resumeActionsProperty;
		}
		private void SetResumeActionsProperty(RepeatGroup value) {
			resumeActionsProperty = value;
		}
		/// <summary>
		/// Files older than version 56 stored a combined resume type, which is split here into a
		/// ResumeType of Movement plus an ObjectType. For example, "ParentObjectMovement" (in any
		/// letter case) becomes Movement with ParentObject. Any other stored value is left
		/// unchanged.
		/// </summary>
		public override void DoVersionUpgrade(XmlReadContext context) {
			if (context.GetFileVersion() < 56) {
				try {
					if (StringExtensions.IsSameIgnoreCase(ResumeTypeProperty().StringValue, "AssociatedObjectMovement")) {
						ResumeTypeProperty().RawValue = SuspendResumeType.Movement.ToString();
						ObjectTypeProperty().RawValue = SuspendResumeObjectType.AssociatedObject.ToString();
					} else if (StringExtensions.IsSameIgnoreCase(ResumeTypeProperty().StringValue, "ParentObjectMovement")) {
						ResumeTypeProperty().RawValue = SuspendResumeType.Movement.ToString();
						ObjectTypeProperty().RawValue = SuspendResumeObjectType.ParentObject.ToString();
					}
				} catch (System.Exception ex) {
					// Any exception is written to the trace and not rethrown, including the null
					// reference that an unbound property would cause. The base upgrade below
					// therefore still runs.
					Trace.TraceError("Exception doing version upgrade for resume step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
				}
			}
			// Runs for every file version, after the local mapping.
			base.DoVersionUpgrade(context);
		}
		/// <summary>
		/// Resumes in a fixed order. The step's own properties go first, with no skip condition and
		/// index -1. Each ResumeActions row follows in row order, and the token leaves through the
		/// primary exit only after all of them.
		/// </summary>
		public override void Execute(TokenRunSpace2 token) {
			Resume(token, new ElementHandle<EnumGridProperty>(ResumeTypeProperty()), new ElementHandle<ElementPropertyInstance>(ProcessNameProperty()), new ElementHandle<NumericExpression>(TokenMatchConditionProperty()), new ElementHandle<EnumGridProperty>(ObjectTypeProperty()), new ElementHandle<ElementPropertyInstance>(ObjectProperty()), new ElementHandle<ElementPropertyInstance>(FlowRegulatorNameProperty()), new ElementHandle<ElementPropertyInstance>(BatchLogicNameProperty()), ElementHandle<NumericExpression>.Empty, -1);
			// The row count is read once before the loop. With zero rows, only the top-level
			// resume above takes effect.
			int count = ResumeActionsProperty().GetRowCount(token, token.ParentRunSpace, null);
			for (int index = 0; index < count; index++) {
				// The row scope is disposed after each Resume call, so handles created from it are
				// used only inside this block.
				using (ResolutionScope scope = ResumeActionsProperty().CreateRowScope(index, token, token.ParentRunSpace, null, StatisticsOption.Option0)) {
					// The column numbers must follow Resume's parameter order: 0 resume type, 1
					// process name, 2 token match condition, 3 object type, 4 object, 5 flow
					// regulator, 6 batch logic, 7 skip condition.
					Resume(token, scope.CreateHandle<EnumGridProperty>(0), scope.CreateHandle<ElementPropertyInstance>(1), scope.CreateHandle<NumericExpression>(2), scope.CreateHandle<EnumGridProperty>(3), scope.CreateHandle<ElementPropertyInstance>(4), scope.CreateHandle<ElementPropertyInstance>(5), scope.CreateHandle<ElementPropertyInstance>(6), scope.CreateHandle<NumericExpression>(7), index);
				}
			}
			PrimaryExit.Execute(token, false);
		}
		/// <summary>
		/// Resolves the resume type and the one target it selects, then resumes that target. Every
		/// resolve gets the same index, which is -1 for the top-level call or the row number for a
		/// ResumeActions row. If the target resolves to null, the method ends without any action.
		/// </summary>
		private void Resume(TokenRunSpace2 token, ElementHandle<EnumGridProperty> resumeTypePropertyInstance, ElementHandle<ElementPropertyInstance> processNamePropertyInstance, ElementHandle<NumericExpression> tokenMatchConditionPropertyInstance, ElementHandle<EnumGridProperty> objectTypePropertyInstance, ElementHandle<ElementPropertyInstance> objectPropertyInstance, ElementHandle<ElementPropertyInstance> flowRegulatorNamePropertyInstance, ElementHandle<ElementPropertyInstance> batchLogicNamePropertyInstance, ElementHandle<NumericExpression> skipResumeConditionPropertyInstance, int index) {
			// A row is skipped only when its skip handle has a target and evaluates above zero; 1
			// skips, while 0 or -2 go on. The top-level call passes ElementHandle.Empty here.
			if (skipResumeConditionPropertyInstance.HasTarget() && skipResumeConditionPropertyInstance.Resolve(token, token.ParentRunSpace, index) > 0) {
				return;
			}
			// The resolved number is cast straight to the enum, so a value that no case matches
			// leaves the switch and does nothing.
			SuspendResumeType resumeType = (SuspendResumeType)resumeTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, index);
			switch (resumeType) {
				case SuspendResumeType.Process:
					StepSequence process = ElementResolver.ResolveSpecificElementByProperty<StepSequence, ElementPropertyInstance>(token, processNamePropertyInstance, index, false, false);
					if (process != null) {
						// When ResolveFlag returns false, the whole process is resumed through a
						// single EndSuspend call. Otherwise the condition is evaluated for each
						// token in the process, and only matching tokens are released.
						if (!tokenMatchConditionPropertyInstance.ResolveFlag(token, token.ParentRunSpace, index)) {
							if (token.TraceFlag) {
								// The trace is built before EndSuspend and shows the suspend count
								// minus one, floored at zero. A count of 3 prints "2", and a count
								// of 0 prints "0".
								string text = string.Format(ResourceStrings.ResumeStepResumingProcess(), process.HierarchicalName, Math.Max(process.GetSuspendCount() - 1, 0).ToString());
								token.traceMethod(token, ScopeKind.Scope0, text);
							}
							process.EndSuspend();
						} else {
							int resumedCount = 0;
							using (StepSequence.TokenEnumerator enumerator = process.GetTokenEnumerator()) {
								while (enumerator.MoveNext()) {
									TokenRunSpace2 matchingToken = enumerator.Current;
									// The condition is resolved with matchingToken as an extra
									// argument, so each token in the process gets its own result.
									// Only results above zero count as matches.
									if (tokenMatchConditionPropertyInstance.Resolve(token, token.ParentRunSpace, matchingToken, index) > 0) {
										if (token.TraceFlag) {
											string text2 = string.Format(ResourceStrings.ResumeStepResumingTokenInProcess(), matchingToken.HierarchicalName, process.HierarchicalName, Math.Max(matchingToken.GetWaitCount() - 1, 0).ToString());
											token.traceMethod(token, ScopeKind.Scope0, text2);
										}
										// Each matching token has its wait count decremented once
										// per Resume call. With two matches, resumedCount ends at
										// 2 for the summary trace below.
										matchingToken.DecrementWaitCount();
										resumedCount++;
									}
								}
							}
							if (token.TraceFlag) {
								string text3 = string.Format(ResourceStrings.ResumeStepResumedTokenInProcessCount(), resumedCount.ToString(), process.HierarchicalName);
								token.traceMethod(token, ScopeKind.Scope0, text3);
							}
						}
						// Returns only when the process was found; a null process reaches the
						// break instead.
						return;
					}
					break;
				case SuspendResumeType.Movement:
					// The object is resolved from the object type handle together with the object
					// handle, not from the object handle alone.
					ObjectRunSpace movingObject = ElementResolver.ResolveElementByProperty<ObjectRunSpace, ElementPropertyInstance>(token, objectTypePropertyInstance, objectPropertyInstance, index, false, false);
					if (movingObject != null) {
						// Only objects with movement characteristics are resumed. For any other
						// object, a property error is reported against the object type property's
						// target, and this entry does nothing more.
						if (movingObject.HasMovementCharacteristics) {
							if (token.TraceFlag) {
								// Like the process trace, this shows the current movement
								// suspension count minus one, floored at zero.
								string text4 = string.Format(ResourceStrings.ResumeStepResumingObjectMovement(), movingObject.HierarchicalName, Math.Max(movingObject.CurrentNumberMovementSuspensions - 1, 0).ToString());
								token.traceMethod(token, ScopeKind.Scope0, text4);
							}
							movingObject.ResumeMovement();
						} else {
							ErrorReporter.ReportPropertyError(token, objectTypePropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorSuspendResumeStepObjectDoesNotHaveMovementCharacteristics(), movingObject.HierarchicalName));
						}
						return;
					}
					break;
				case SuspendResumeType.FlowRegulator:
					RegulatorNode flowRegulator = ElementResolver.ResolveSpecificElementByProperty<RegulatorNode, ElementPropertyInstance>(token, flowRegulatorNamePropertyInstance, index, false, false);
					if (flowRegulator != null) {
						if (token.TraceFlag) {
							// Shows the regulator's suspension count minus one, floored at zero; 1
							// prints "0".
							string text5 = string.Format(ResourceStrings.ResumeStepResumingRegulatorFlow(), flowRegulator.HierarchicalName, Math.Max(flowRegulator.SuspensionCount() - 1, 0).ToString());
							token.traceMethod(token, ScopeKind.Scope0, text5);
						}
						flowRegulator.EndFlowSuspension();
						return;
					}
					break;
				case SuspendResumeType.Batch:
					QueueBlockRunSpace batchLogic = ElementResolver.ResolveSpecificElementByProperty<QueueBlockRunSpace, ElementPropertyInstance>(token, batchLogicNamePropertyInstance, index, false, false);
					if (batchLogic != null) {
						if (token.TraceFlag) {
							// Here the active count minus one is printed without a floor, so an
							// active count of 4 prints "3".
							string text6 = string.Format(ResourceStrings.ResumeStepResumingBatchLogic(), batchLogic.HierarchicalName, (batchLogic.GetActiveCount() - 1).ToString());
							token.traceMethod(token, ScopeKind.Scope0, text6);
						}
						// This case ends at the break, not a return; either way, nothing follows
						// the switch.
						batchLogic.EndQueueHold();
					}
					break;
			}
		}
	}
	/// <summary>
	/// Declares the ride step's property definitions once, in the constructor. The names given here
	/// are the exact strings that RideStep.BindToPropertyInstances searches for, so renaming one on
	/// either side leaves that field null.
	/// </summary>
	[StepCategory("Node")]
	internal class RideStepDefinition : SingletonStepDefinition<RideStepDefinition> {
		public RideStepDefinition(ServiceContainer services) : base("Ride", services, default(System.ValueTuple<string, string, string>?)) {
			SetDescription(ResourceStrings.StepDescriptionRide());
			// Defaults to Specific, so a new step reads TransporterName unless the setting is
			// changed.
			EnumProperty transporterTypeProperty = new EnumProperty("TransporterType", typeof(TransporterType)) {
				DisplayName = ResourceStrings.Ride_TransporterType_DisplayName,
				Description = ResourceStrings.Ride_TransporterType_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = TransporterType.Specific.ToString()
			};
			// Tied to transporter type switch value 0.0, while the list property below uses 1.0.
			// Execute reads this property only for Specific and the list only for FromList.
			ObjectReferenceProperty transporterNameProperty = new ObjectReferenceProperty("TransporterName", ValidObjectType.Transporter) {
				DisplayName = ResourceStrings.Ride_TransporterName_DisplayName,
				Description = ResourceStrings.Ride_TransporterName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};
			((PropertyDefinition)transporterNameProperty).SwitchProperty = transporterTypeProperty;
			((PropertyDefinition)transporterNameProperty).SetSwitchValue(0.0);
			// Has an empty default and is not required, because only one of the name and the list
			// is needed for any given transporter type.
			transporterNameProperty.DefaultString = string.Empty;
			transporterNameProperty.RequiredValue = false;
			TransporterListDefinition transporterListNameProperty = new TransporterListDefinition("TransporterListName") {
				DisplayName = ResourceStrings.Ride_TransporterListName_DisplayName,
				Description = ResourceStrings.Ride_TransporterListName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				SwitchProperty = transporterTypeProperty
			};
			transporterListNameProperty.SetSwitchValue(1.0);
			transporterListNameProperty.RequiredValue = false;
			// Defaults to ReserveClosest, which Execute maps to the distance-first comparer.
			EnumProperty reservationMethodProperty = new EnumProperty("ReservationMethod", typeof(ReservationMethod)) {
				DisplayName = ResourceStrings.Ride_ReservationMethod_DisplayName,
				Description = ResourceStrings.Ride_ReservationMethod_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = ReservationMethod.ReserveClosest.ToString()
			};
			// Defaults to PreferredOrder. With that goal, GetSelectionValue ignores the value
			// expression and scores candidates by the order in which they were added.
			EnumProperty selectionGoalProperty = new EnumProperty("SelectionGoal", typeof(ExtendedSelectionGoal)) {
				DisplayName = ResourceStrings.Ride_SelectionGoal_DisplayName,
				Description = ResourceStrings.Ride_SelectionGoal_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = ExtendedSelectionGoal.PreferredOrder.ToString()
			};
			// Is required and switched on the selection goal at value 0.0, with the Maximum
			// numeric condition. Execute evaluates it only for goals other than PreferredOrder,
			// and files older than version 233 load it under the name "SelectionExpression".
			ExpressionProperty selectionValueExpressionProperty = new ExpressionProperty("SelectionValueExpression") {
				DisplayName = ResourceStrings.Ride_SelectionValueExpression_DisplayName,
				Description = ResourceStrings.Ride_SelectionValueExpression_Description,
				DefaultString = "Candidate.Transporter.RideStationOverload",
				ParentProperty = selectionGoalProperty,
				SupportForeignStates = true,
				RequiredValue = true
			};
			// Infinity is disallowed here, and also for the condition below.
			selectionValueExpressionProperty.SetInfinityAllowed(false);
			((PropertyDefinition)selectionValueExpressionProperty).SwitchProperty = selectionGoalProperty;
			((PropertyDefinition)selectionValueExpressionProperty).SetSwitchValue(0.0);
			selectionValueExpressionProperty.SwitchNumericCondition = SwitchNumericConditions.Maximum;
			// Is optional and is not evaluated in this file; the instance is passed unevaluated to
			// the pickup request pool's Acquire call.
			ExpressionProperty selectionConditionProperty = new ExpressionProperty("SelectionCondition") {
				DisplayName = ResourceStrings.Ride_SelectionCondition_DisplayName,
				Description = ResourceStrings.Ride_SelectionCondition_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				SupportForeignStates = true,
				RequiredValue = false
			};
			selectionConditionProperty.SetInfinityAllowed(false);
			// Defaults to WaitInputQueue for new steps. LoadOldDefaultValuesForLoadFrom gives
			// files older than version 114 the value SelectThenWaitOutputQueue instead.
			EnumProperty tokenWaitActionProperty = new EnumProperty("TokenWaitAction", typeof(TransferTokenWaitAction)) {
				DisplayName = ResourceStrings.Ride_TokenWaitAction_DisplayName,
				Description = ResourceStrings.Ride_TokenWaitAction_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = TransferTokenWaitAction.WaitInputQueue.ToString()
			};
			GetRootPropertyGroup().Add(transporterTypeProperty);
			GetRootPropertyGroup().Add(transporterNameProperty);
			GetRootPropertyGroup().Add(transporterListNameProperty);
			GetRootPropertyGroup().Add(reservationMethodProperty);
			GetRootPropertyGroup().Add(selectionGoalProperty);
			GetRootPropertyGroup().Add(selectionValueExpressionProperty);
			GetRootPropertyGroup().Add(selectionConditionProperty);
			GetRootPropertyGroup().Add(tokenWaitActionProperty);
		}
		/// <summary>
		/// Each instance receives this definition's Context as its service container.
		/// </summary>
		public override ObjectInstance CreateInstance(string name) {
			return new RideStep(name, Context);
		}
	}
	internal class RideStep : SeededDefinitionBase<RideStepDefinition> {
		/// <summary>
		/// Is an immutable record of one eligible transporter. Score is the selection value
		/// (negated for LargestValue), and PathDistance is the shortest path to the entity's node.
		/// IsOnPlannedPath is true when the entity already holds a reservation on that transporter.
		/// Index is the list count at insertion, which serves as the last tie-breaker in every
		/// comparer so that List.Sort, which is not stable, still gives a repeatable order.
		/// </summary>
		private readonly struct VisitCandidate {
			public readonly TransporterRunSpace Candidate;
			public readonly double Score;
			public readonly double PathDistance;
			public readonly bool IsOnPlannedPath;
			public readonly int Index;
			/// <summary>
			/// Each comparer is built once and shared by all sorts.
			/// </summary>
			private static readonly Comparer<VisitCandidate> byDistance = Comparer<VisitCandidate>.Create(CompareByDistance);
			private static readonly Comparer<VisitCandidate> byScore = Comparer<VisitCandidate>.Create(CompareByScore);
			private static readonly Comparer<VisitCandidate> byScoreOnly = Comparer<VisitCandidate>.Create(CompareByScoreOnly);
			public VisitCandidate(TransporterRunSpace transporter, double value, double travelingDistance, bool isAlreadyConnected, int defaultSortOrder) {
				this.Candidate = transporter;
				this.Score = value;
				this.PathDistance = travelingDistance;
				this.IsOnPlannedPath = isAlreadyConnected;
				this.Index = defaultSortOrder;
			}
			public static Comparer<VisitCandidate> ByDistanceComparer() {
				return VisitCandidate.byDistance;
			}
			public static Comparer<VisitCandidate> ByScoreComparer() {
				return VisitCandidate.byScore;
			}
			public static Comparer<VisitCandidate> ByScoreOnlyComparer() {
				return VisitCandidate.byScoreOnly;
			}
			/// <summary>
			/// Because right is compared to left, candidates on the planned path sort first. Ties
			/// are then broken by shorter distance, then lower score, then lower index. For
			/// example, a candidate on the path at distance 50 comes before one off the path at
			/// distance 10.
			/// </summary>
			private static int CompareByDistance(VisitCandidate left, VisitCandidate right) {
				int result = right.IsOnPlannedPath.CompareTo(left.IsOnPlannedPath);
				if (result != 0) {
					return result;
				}
				result = left.PathDistance.CompareTo(right.PathDistance);
				if (result != 0) {
					return result;
				}
				result = left.Score.CompareTo(right.Score);
				if (result != 0) {
					return result;
				}
				return left.Index.CompareTo(right.Index);
			}
			/// <summary>
			/// Follows the same planned-path rule, but compares score before distance.
			/// </summary>
			private static int CompareByScore(VisitCandidate left, VisitCandidate right) {
				int result = right.IsOnPlannedPath.CompareTo(left.IsOnPlannedPath);
				if (result != 0) {
					return result;
				}
				result = left.Score.CompareTo(right.Score);
				if (result != 0) {
					return result;
				}
				result = left.PathDistance.CompareTo(right.PathDistance);
				if (result != 0) {
					return result;
				}
				return left.Index.CompareTo(right.Index);
			}
			/// <summary>
			/// Ignores distance entirely: the planned path comes first, then score, then insertion
			/// order.
			/// </summary>
			private static int CompareByScoreOnly(VisitCandidate left, VisitCandidate right) {
				int result = right.IsOnPlannedPath.CompareTo(left.IsOnPlannedPath);
				if (result != 0) {
					return result;
				}
				result = left.Score.CompareTo(right.Score);
				if (result != 0) {
					return result;
				}
				return left.Index.CompareTo(right.Index);
			}
		}
		private EnumGridProperty transporterTypeProperty;
		private CollectionArgument transporterNameProperty;
		private TransporterListInstance transporterListNameProperty;
		private EnumGridProperty reservationMethodProperty;
		private EnumGridProperty selectionGoalProperty;
		private NumericExpression selectionValueExpressionProperty;
		private NumericExpression selectionConditionProperty;
		private EnumGridProperty tokenWaitActionProperty;
		public RideStep(string name, ServiceContainer services) : base(name, services) {
		}
		/// <summary>
		/// Uses the same name lookup as the resume step. A missing name or a different runtime type
		/// leaves the field null.
		/// </summary>
		protected override void BindToPropertyInstances() {
			transporterTypeProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "TransporterType"), FactoryFlag.Flag0) as EnumGridProperty;
			transporterNameProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "TransporterName"), FactoryFlag.Flag0) as CollectionArgument;
			transporterListNameProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "TransporterListName"), FactoryFlag.Flag0) as TransporterListInstance;
			reservationMethodProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "ReservationMethod"), FactoryFlag.Flag0) as EnumGridProperty;
			selectionGoalProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "SelectionGoal"), FactoryFlag.Flag0) as EnumGridProperty;
			selectionValueExpressionProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "SelectionValueExpression"), FactoryFlag.Flag0) as NumericExpression;
			selectionConditionProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "SelectionCondition"), FactoryFlag.Flag0) as NumericExpression;
			tokenWaitActionProperty = propertyGroup.Find((System.Predicate<PropertyInstance>)(property => property.Name == "TokenWaitAction"), FactoryFlag.Flag0) as EnumGridProperty;
			base.BindToPropertyInstances();
		}
		public EnumGridProperty TransporterTypeProperty() {
			return transporterTypeProperty;
		}
		public CollectionArgument TransporterNameProperty() {
			return transporterNameProperty;
		}
		public TransporterListInstance TransporterListNameProperty() {
			return transporterListNameProperty;
		}
		public EnumGridProperty ReservationMethodProperty() {
			return reservationMethodProperty;
		}
		public EnumGridProperty SelectionGoalProperty() {
			return selectionGoalProperty;
		}
		public NumericExpression SelectionValueExpressionProperty() {
			return selectionValueExpressionProperty;
		}
		public NumericExpression SelectionConditionProperty() {
			return selectionConditionProperty;
		}
		public EnumGridProperty TokenWaitActionProperty() {
			return tokenWaitActionProperty;
		}
		/// <summary>
		/// Ends early through the primary exit if the entity is in a transition, has no current
		/// node, or has no transporter to target. Otherwise it registers the token on the entity,
		/// queues a pickup request and picks a transporter if one is eligible.
		/// </summary>
		public override void Execute(TokenRunSpace2 token) {
			// The token's associated object is resolved as the entity that will ride.
			TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
			// These errors are reported and the token leaves the step. The code below uses
			// entity.CurrentNode.
			if (entity.GetTransitionState() != EntityLocationTransitionState.None) {
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorRideStepInvalidEntityCurrentLocationTransitionState(), entity.HierarchicalName, entity.GetTransitionState().ToString()));
				PrimaryExit.Execute(token, false);
				return;
			} else if (entity.CurrentNode == null) {
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorRideStepInvalidEntityCurrentLocationType(), entity.HierarchicalName, entity.CurrentLocationDescriptionString));
				PrimaryExit.Execute(token, false);
				return;
			}
			TransporterType transporterType = (TransporterType)TransporterTypeProperty().GetEnumValue(token, token.ParentRunSpace);
			ReservationMethod reservationMethod = (ReservationMethod)ReservationMethodProperty().GetEnumValue(token, token.ParentRunSpace);
			ExtendedSelectionGoal selectionGoal = (ExtendedSelectionGoal)SelectionGoalProperty().GetEnumValue(token, token.ParentRunSpace);
			TransporterRunSpace transporter = null;
			ListReference2 transporterList = ListReference2.Empty;
			switch (transporterType) {
				case TransporterType.Specific:
					// A null transporter sends the token on without queuing anything.
					transporter = ElementResolver.ResolveSpecificElement<TransporterRunSpace>(token, (PropertyInstance)TransporterNameProperty(), true, false);
					if (transporter == null) {
						PrimaryExit.Execute(token, false);
						return;
					}
					break;
				case TransporterType.FromList:
					// An empty list reference exits without a trace. A list that resolves but has
					// zero rows exits with a trace message.
					transporterList = ElementResolver.ResolveList(token, (PropertyInstance)TransporterListNameProperty(), ListType.Transporter);
					if (transporterList.IsEmpty()) {
						PrimaryExit.Execute(token, false);
						return;
					}
					if (transporterList.Count(token, token.ParentRunSpace) == 0) {
						if (token.TraceFlag) {
							string text = string.Format(ResourceStrings.RideStepIgnoringRideRequestTransporterListIsEmpty(), entity.HierarchicalName, transporterList.GetInstanceName());
							token.traceMethod(token, ScopeKind.Scope0, text);
						}
						PrimaryExit.Execute(token, false);
						return;
					}
					break;
			}
			// These steps run only after all the early exits above, so a rejected request leaves
			// the entity's tokens and destination unchanged.
			entity.AddToken(token);
			if (entity.HasDestinationFlag()) {
				entity.DestinationNode = null;
			}
			// WaitOutputQueue and WaitInputQueue complete the token on the entity's transferring
			// or transferred event. SelectThenWaitOutputQueue takes neither branch and exits
			// through the final check of the method instead.
			TransferTokenWaitAction waitAction = (TransferTokenWaitAction)TokenWaitActionProperty().GetEnumValue(token, token.ParentRunSpace);
			if (waitAction == TransferTokenWaitAction.WaitOutputQueue) {
				PrimaryExit.Complete(token, entity.GetTransferringEvent());
			} else if (waitAction == TransferTokenWaitAction.WaitInputQueue) {
				PrimaryExit.Complete(token, entity.GetTransferredEvent());
			}
			entity.SetTransitionState(EntityLocationTransitionState.WaitingToTransferToStation);
			if (token.TraceFlag) {
				string text2 = string.Format(ResourceStrings.RideStepEntityInsertedIntoRidePickupQueue(), entity.HierarchicalName, entity.CurrentNode.HierarchicalName);
				token.traceMethod(token, ScopeKind.Scope0, text2);
			}
			TransporterPickupRequest request = ((ElementRunSpace)token).GetRunContext().GetPickupRequestPool().Acquire(token, waitAction, entity, (transporterType == TransporterType.Specific) ? new PickupTarget(transporter) : new PickupTarget(transporterList), SelectionConditionProperty(), reservationMethod);
			// The request is ranked by the current model time in hours and enters the node's ride
			// pickup queue before any candidate is chosen.
			entity.CurrentNode.GetRidePickupQueue().InsertItemWithRank(((ElementRunSpace)token).GetRunContext().pickupRequestPopulation.Acquire(request), token.GetModelContext().CurrentHours());
			List<VisitCandidate> candidates = new List<VisitCandidate>();
			switch (transporterType) {
				case TransporterType.Specific:
					AddCandidates(token, request, transporter, selectionGoal, candidates, ColumnValue.Empty);
					break;
				case TransporterType.FromList:
					// The enumerator is disposed in finally even if AddCandidates throws. Rows
					// whose value is not a TransporterRunSpace are skipped, and each row is passed
					// on as the evaluation parameters.
					ListReference2.ColumnValueEnumerator enumerator = transporterList.EnumerateColumnInfos(token, transporterList.GetValue()).GetEnumerator();
					try {
						while (enumerator.MoveNext()) {
							ColumnValue row = enumerator.Current;
							TransporterRunSpace listedTransporter = row.GetValue() as TransporterRunSpace;
							if (listedTransporter != null) {
								AddCandidates(token, request, listedTransporter, selectionGoal, candidates, row);
							}
						}
					} finally {
						enumerator.Dispose();
					}
					break;
			}
			// When no transporter is eligible, the request is handed to the parent queue instead
			// of being offered to a transporter.
			if (candidates.Count == 0) {
				if (token.TraceFlag) {
					string text3 = string.Format(ResourceStrings.RideStepEntityPlacedInGlobalVisitRequestQueue(), entity.HierarchicalName, entity.CurrentFacilityRunSpace.HierarchicalName);
					token.traceMethod(token, ScopeKind.Scope0, text3);
				}
				request.EnqueueToParent();
			} else {
				// Any reservation method not listed here leaves the candidates in insertion order.
				// For example, under ReserveClosest, a candidate on the path at distance 30 beats
				// one off the path at distance 5.
				switch (reservationMethod) {
					case ReservationMethod.FirstAvailableAtLocation:
						candidates.Sort(VisitCandidate.ByScoreOnlyComparer());
						break;
					case ReservationMethod.ReserveBest:
						candidates.Sort(VisitCandidate.ByScoreComparer());
						break;
					case ReservationMethod.ReserveClosest:
						candidates.Sort(VisitCandidate.ByDistanceComparer());
						break;
				}
				// Only the first candidate after sorting is notified; the others are dropped.
				VisitCandidate selected = candidates[0];
				request.NotifyVisitRequestAccepted(token, selected.Candidate);
			}
			if (waitAction == TransferTokenWaitAction.SelectThenWaitOutputQueue) {
				PrimaryExit.Execute(token, false);
			}
		}
		/// <summary>
		/// A transporter that is a static population parent is replaced by every agent in its
		/// display path's agent list. The parent itself is never added; any other transporter is
		/// checked on its own.
		/// </summary>
		private void AddCandidates(TokenRunSpace2 token, TransporterPickupRequest request, TransporterRunSpace transporter, ExtendedSelectionGoal selectionGoal, List<VisitCandidate> validTransporters, ColumnValue evaluateParams) {
			if (!transporter.IsAgentPopulationStaticParent) {
				AddCandidate(token, request, transporter, selectionGoal, validTransporters, evaluateParams);
				return;
			}
			using (ReadOnlyListView<PopulationAgent>.ListViewEnumerator enumerator = ((PopulationAgent)transporter).GetDisplayPath().Agents.GetListEnumerator()) {
				while (enumerator.MoveNext()) {
					TransporterRunSpace member = (TransporterRunSpace)enumerator.CurrentItem;
					AddCandidate(token, request, member, selectionGoal, validTransporters, evaluateParams);
				}
			}
		}
		/// <summary>
		/// Adds the transporter only if the request accepts it, and only if neither its path
		/// distance nor its selection value is NaN. GetSelectionValue runs before Add, so under
		/// PreferredOrder the score equals the Index given here; for example, the third accepted
		/// candidate gets both Score 2 and Index 2.
		/// </summary>
		private void AddCandidate(TokenRunSpace2 token, TransporterPickupRequest request, TransporterRunSpace transporter, ExtendedSelectionGoal selectionGoal, List<VisitCandidate> validTransporters, ColumnValue evaluateParams) {
			if (request.IsEligibleForPlanVisitSelection(token, transporter, evaluateParams)) {
				double shortestPathDistanceToNode = transporter.GetShortestPathDistanceToNode(request.GetOwner().CurrentNode);
				double value = GetSelectionValue(token, transporter, selectionGoal, validTransporters, evaluateParams);
				// A reservation index of 0 or more for the request owner counts as already being
				// on the transporter's planned path; a null resource state counts as not on it.
				bool isOnPlannedPath = transporter.ResourceState() != null && transporter.ResourceState().GetReservationIndex(request.GetOwner()) >= 0;
				if (!double.IsNaN(shortestPathDistanceToNode) && !double.IsNaN(value)) {
					validTransporters.Add(new VisitCandidate(transporter, value, shortestPathDistanceToNode, isOnPlannedPath, validTransporters.Count));
				}
			}
		}
		/// <summary>
		/// Returns a score in which lower is better, to suit the ascending comparers. For
		/// LargestValue, values 3 and 7 become -3 and -7, so the 7 sorts first. Other goals that
		/// use the expression return the value unchanged.
		/// </summary>
		private double GetSelectionValue(TokenRunSpace2 token, ObjectRunSpace transporter, ExtendedSelectionGoal selectionGoal, List<VisitCandidate> validTransporters, ColumnValue evaluateParams) {
			if (selectionGoal == ExtendedSelectionGoal.PreferredOrder) {
				return validTransporters.Count;
			}
			// The expression is evaluated with the candidate transporter and the list row as
			// context, so each candidate gets its own value.
			double value = (double)SelectionValueExpressionProperty().Evaluate(token, token.ParentRunSpace, transporter, evaluateParams);
			if (selectionGoal == ExtendedSelectionGoal.LargestValue) {
				value = -value;
			}
			return value;
		}
		/// <summary>
		/// Applies the older default before the base load. A value saved in the file is expected to
		/// be read afterwards.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context) {
			if (context.GetFileVersion() < 114) {
				TokenWaitActionProperty().RawValue = TransferTokenWaitAction.SelectThenWaitOutputQueue.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
		public override PropertyInstance GetPropertyForLoad(string loadPropertyName, XmlReadContext context) {
			// Files older than version 233 saved the value expression under the name
			// "SelectionExpression", compared here with IsSameIgnoreCaseAlt. This redirects that
			// name to the current property, and every other name goes to the base lookup.
			if (context.GetFileVersion() < 233 && StringExtensions.IsSameIgnoreCaseAlt(loadPropertyName, "SelectionExpression")) {
				return (PropertyInstance)SelectionValueExpressionProperty();
			}
			return base.GetPropertyForLoad(loadPropertyName, context);
		}
	}
}
