/*
 * Defines an inventory model element that holds seventeen property references and makes them
 * available to its run space. BindPropertyInstanceReferences fills every reference by reading the
 * element's property group in a fixed order, after the base class has taken its own slots. Each
 * reference has a public getter and a private setter, so only this class can replace a bound
 * property. CreateElementRunSpace pairs the element with InventoryElementRunSpace, which reads
 * these getters when it is configured.
 */
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
	internal class InventoryElement : LogExpressions.ModelElement
	{
		/// <summary>
		/// The base constructor is the only work done here. Every reference stays null until
		/// BindPropertyInstanceReferences runs, so each getter returns null before binding.
		/// </summary>
		public InventoryElement(InventoryDefinition definition, string name, ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// The run space resolves this reference to the InventoryRunSpace it tracks. If nothing
		/// resolves, configuration stops at that point.
		/// </summary>
		public LogExpressions.ElementPropertyInstance OrderSource()
		{
			return this.orderSource;
		}

		private void SetOrderSource(LogExpressions.ElementPropertyInstance value)
		{
			this.orderSource = value;
		}

		/// <summary>
		/// The run space resolves this to the fixed object used as the site. If it is missing, the
		/// run space reports an error and stops configuring.
		/// </summary>
		public ModelElements.CollectionArgument CostModel()
		{
			return this.costModel;
		}

		private void SetCostModel(ModelElements.CollectionArgument value)
		{
			this.costModel = value;
		}

		/// <summary>
		/// This is evaluated once during configuration and applied to the tracker as a quantity
		/// change. It is not passed to Configure with the other rules.
		/// </summary>
		public Storage.NumericExpression ReviewPolicy()
		{
			return this.reviewPolicy;
		}

		private void SetReviewPolicy(Storage.NumericExpression value)
		{
			this.reviewPolicy = value;
		}

		/// <summary>
		/// Its enum value gives the InventoryReviewPeriod, which decides whether a timer is looked
		/// up and whether a replenishment policy reference is built.
		/// </summary>
		public Storage.EnumGridProperty ReviewPeriodRule()
		{
			return this.reviewPeriodRule;
		}

		private void SetReviewPeriodRule(Storage.EnumGridProperty value)
		{
			this.reviewPeriodRule = value;
		}

		/// <summary>
		/// The run space resolves this to a Storage.TimerElement2, and only when the review period
		/// is Random.
		/// </summary>
		public LogExpressions.ElementPropertyInstance BackorderSource()
		{
			return this.backorderSource;
		}

		private void SetBackorderSource(LogExpressions.ElementPropertyInstance value)
		{
			this.backorderSource = value;
		}

		/// <summary>
		/// This is turned into a replenishment policy reference for every review period except
		/// Continuous.
		/// </summary>
		public AllocationModel.ReplenishmentPolicyInstance ItemSpec()
		{
			return this.itemSpec;
		}

		private void SetItemSpec(AllocationModel.ReplenishmentPolicyInstance value)
		{
			this.itemSpec = value;
		}

		/// <summary>
		/// This is resolved to a bool before it reaches the tracker, unlike the numeric rules,
		/// which are passed unevaluated.
		/// </summary>
		public Storage.BoolExpression LotSizeRule()
		{
			return this.lotSizeRule;
		}

		private void SetLotSizeRule(Storage.BoolExpression value)
		{
			this.lotSizeRule = value;
		}

		public LogExpressions.ElementPropertyInstance QuantitySource()
		{
			return this.quantitySource;
		}

		private void SetQuantitySource(LogExpressions.ElementPropertyInstance value)
		{
			this.quantitySource = value;
		}

		public Storage.EnumGridProperty QueueRanking()
		{
			return this.queueRanking;
		}

		private void SetQueueRanking(Storage.EnumGridProperty value)
		{
			this.queueRanking = value;
		}

		public Storage.NumericExpression ReorderQuantityRule()
		{
			return this.reorderQuantityRule;
		}

		private void SetReorderQuantityRule(Storage.NumericExpression value)
		{
			this.reorderQuantityRule = value;
		}

		public Storage.NumericExpression SafetyStockRule()
		{
			return this.safetyStockRule;
		}

		private void SetSafetyStockRule(Storage.NumericExpression value)
		{
			this.safetyStockRule = value;
		}

		public Storage.NumericExpression ReorderPointRule()
		{
			return this.reorderPointRule;
		}

		private void SetReorderPointRule(Storage.NumericExpression value)
		{
			this.reorderPointRule = value;
		}

		public Storage.EnumGridProperty BackorderPolicy()
		{
			return this.backorderPolicy;
		}

		private void SetBackorderPolicy(Storage.EnumGridProperty value)
		{
			this.backorderPolicy = value;
		}

		public Storage.NumericExpression ReturnRule()
		{
			return this.returnRule;
		}

		private void SetReturnRule(Storage.NumericExpression value)
		{
			this.returnRule = value;
		}

		public LogExpressions.ElementPropertyInstance ExpediteSource()
		{
			return this.expediteSource;
		}

		private void SetExpediteSource(LogExpressions.ElementPropertyInstance value)
		{
			this.expediteSource = value;
		}

		public Storage.NumericExpression DemandRule()
		{
			return this.demandRule;
		}

		private void SetDemandRule(Storage.NumericExpression value)
		{
			this.demandRule = value;
		}

		public LogExpressions.ElementPropertyInstance ReleaseSource()
		{
			return this.releaseSource;
		}

		private void SetReleaseSource(LogExpressions.ElementPropertyInstance value)
		{
			this.releaseSource = value;
		}

		/// <summary>
		/// The base class binds its own properties starting at index and returns the first unused
		/// slot. This override reads the next seventeen slots in a fixed order and returns the slot
		/// after them. For example, if the base returns 5, slots 5 through 21 are bound here and 22
		/// is returned. The read order must match the layout of the property group. Any shift casts
		/// a slot to the wrong type, which throws InvalidCastException for a non-null entry of
		/// another type.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);
			this.SetOrderSource((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			this.SetCostModel((ModelElements.CollectionArgument)this.propertyGroup[index++]);
			this.SetReviewPolicy((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetReviewPeriodRule((Storage.EnumGridProperty)this.propertyGroup[index++]);
			this.SetBackorderSource((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			this.SetItemSpec((AllocationModel.ReplenishmentPolicyInstance)this.propertyGroup[index++]);
			this.SetLotSizeRule((Storage.BoolExpression)this.propertyGroup[index++]);
			this.SetQuantitySource((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			this.SetQueueRanking((Storage.EnumGridProperty)this.propertyGroup[index++]);
			this.SetReorderQuantityRule((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetSafetyStockRule((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetReorderPointRule((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetBackorderPolicy((Storage.EnumGridProperty)this.propertyGroup[index++]);
			this.SetReturnRule((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetExpediteSource((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			this.SetDemandRule((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetReleaseSource((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			return index;
		}

		/// <summary>
		/// InventoryElementRunSpace casts its ElementDefinition back to InventoryElement during
		/// configuration, so it has to be created with this element as its definition.
		/// </summary>
		public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace parent, App.Experiments.ModelRun run)
		{
			return (LogExpressions.ElementRunSpace)new InventoryElementRunSpace(parent, run, this);
		}

		public override int IconIndex
		{
			get
			{
				return 22;
			}
		}

		/// <summary>
		/// These fields are set only from BindPropertyInstanceReferences, and the run space reads
		/// them through the public getters.
		/// </summary>
		private LogExpressions.ElementPropertyInstance orderSource;

		private ModelElements.CollectionArgument costModel;

		private Storage.NumericExpression reviewPolicy;

		private Storage.EnumGridProperty reviewPeriodRule;

		private LogExpressions.ElementPropertyInstance backorderSource;

		private AllocationModel.ReplenishmentPolicyInstance itemSpec;

		private Storage.BoolExpression lotSizeRule;

		private LogExpressions.ElementPropertyInstance quantitySource;

		private Storage.EnumGridProperty queueRanking;

		private Storage.NumericExpression reorderQuantityRule;

		private Storage.NumericExpression safetyStockRule;

		private Storage.NumericExpression reorderPointRule;

		private Storage.EnumGridProperty backorderPolicy;

		private Storage.NumericExpression returnRule;

		private LogExpressions.ElementPropertyInstance expediteSource;

		private Storage.NumericExpression demandRule;

		private LogExpressions.ElementPropertyInstance releaseSource;
	}
}
