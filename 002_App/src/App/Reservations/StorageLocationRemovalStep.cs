/*
 * Unlinks storage areas or storage bins from parent storage groups when a token runs the step,
 * then sends the token through the primary exit. The rows come from the "StorageLocationRemovals"
 * repeat group. Each row is read inside its own scope by column index: 0 parent, 1 location type,
 * 2 child area, 3 child bin and 4 skip condition. A row is passed over when it is skipped, when
 * its parent or child does not resolve, or when its child is not linked to the parent; the
 * unlinked case is reported only through trace messages.
 */
using Dorvetec.DorvetecEnums;
using AllocationModel;
using Constraints;
using Descriptors;
using Localization;
using LogExpressions;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Tables;

namespace App.Reservations
{
	class StorageLocationRemovalStep : Definitions.SeededDefinitionBase<RemoveStorageLocationsStep>
	{
		private RepeatGroup removals;
		public StorageLocationRemovalStep(string name, ServiceContainer services)
			: base(name, services) { }
		protected override void BindToPropertyInstances()
		{
			// The hard cast throws if the property found under this name is not a RepeatGroup,
			// unlike the `as` casts used elsewhere.
			this.Removals = (RepeatGroup)propertyGroup.Find(property => property.Name == "StorageLocationRemovals", FactoryFlag.Flag0);
			base.BindToPropertyInstances();
		}
		public RepeatGroup Removals
		{
			get { return this.removals; }
			private set { this.removals = value; }
		}
		public override void Execute(Definitions.TokenRunSpace2 context)
		{
			// The row count is evaluated once before the loop; a count of 3 visits rows 0, 1 and
			// 2.
			for (int count = this.Removals.GetRowCount(context, context.ParentRunSpace, null), index = 0; index < count; index++)
			{
				// The using block disposes each row's scope, also when a `continue` leaves the row
				// early.
				using (ResolutionScope scope = this.Removals.CreateRowScope(index, context, context.ParentRunSpace, null, StatisticsOption.Option0))
				{
					ElementHandle<NumericExpression> skipCondition = scope.CreateHandle<NumericExpression>(4);
					// Any value above zero skips the row, so 1 or 0.5 skips it, while 0 or a
					// negative value processes it.
					if ((double)skipCondition.Resolve(context, context.ParentRunSpace, index) > 0d) { continue; }
					ElementHandle<ElementPropertyInstance> parentHandle = scope.CreateHandle<ElementPropertyInstance>(0);
					Expressions2.ExpressionValue parentValue = parentHandle.Resolve(context, context.ParentRunSpace, index);
					// A parent that resolves to an element other than a StorageGroup is skipped
					// without a trace message.
					StorageGroup parent = parentValue.GetElement() as StorageGroup;
					if (parent == null) { continue; }
					ElementHandle<EnumGridProperty> locationType = scope.CreateHandle<EnumGridProperty>(1);
					string text1, text2;
					// Only StorageArea reads the child from column 2; every other type value
					// treats the child as a bin from column 3.
					if ((StorageLocationType)locationType.ResolveEnum(context, context.ParentRunSpace, index) == StorageLocationType.StorageArea)
					{
						ElementHandle<ElementPropertyInstance> childAreaHandle = scope.CreateHandle<ElementPropertyInstance>(2);
						StorageGroup childArea;
						if ((childArea = ElementResolver.ResolveSpecificElementByProperty<StorageGroup, ElementPropertyInstance>(context, childAreaHandle, index, false, false)) == null) { continue; }
						// The removing message is traced before the link check, so a trace can
						// show a removal attempt followed by a not-found message.
						if (context.TraceFlag) { text2 = string.Format(ResourceStrings.RemoveStorageLocationsStepRemovingChildStorageArea(), childArea.HierarchicalName, parent.HierarchicalName); context.traceMethod(context, ScopeKind.Scope0, text2); }
						// UnlinkGroup runs only when the area is currently linked to this parent.
						if (!parent.IsLinkedGroup(childArea))
						{
							if (context.TraceFlag) { text1 = string.Format(ResourceStrings.RemoveStorageLocationsStepChildStorageAreaNotFound(), childArea.HierarchicalName, parent.HierarchicalName); context.traceMethod(context, ScopeKind.Scope0, text1); }
							continue;
						}
						parent.UnlinkGroup(childArea);
					}
					else
					{
						ElementHandle<ElementPropertyInstance> childBinHandle = scope.CreateHandle<ElementPropertyInstance>(3);
						StorageRunSpaceBase childBin;
						if ((childBin = ElementResolver.ResolveSpecificElementByProperty<StorageRunSpaceBase, ElementPropertyInstance>(context, childBinHandle, index, false, false)) == null) { continue; }
						if (context.TraceFlag) { text2 = string.Format(ResourceStrings.RemoveStorageLocationsStepRemovingChildStorageBin(), childBin.HierarchicalName, parent.HierarchicalName); context.traceMethod(context, ScopeKind.Scope0, text2); }
						// UnlinkUnit is reached only for a bin that IsLinkedUnit reports as linked
						// to the parent.
						if (!parent.IsLinkedUnit(childBin))
						{
							if (context.TraceFlag) { text1 = string.Format(ResourceStrings.RemoveStorageLocationsStepChildStorageBinNotFound(), childBin.HierarchicalName, parent.HierarchicalName); context.traceMethod(context, ScopeKind.Scope0, text1); }
							continue;
						}
						parent.UnlinkUnit(childBin);
					}
				}
			}
			// The exit runs once after all rows, whether or not any location was removed.
			PrimaryExit.Execute(context, false);
		}
	}
}
