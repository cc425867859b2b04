/*
 * Holds the per-instance property values of a Regulator element. After the base class binds its
 * own properties, BindPropertyInstanceReferences walks the shared propertyGroup by position. It
 * caches each regulator property in a typed field, in the order RegulatorDefinition added them.
 * The getters return those cached references, GetUnits derives the element's unit from one of
 * them, and CreateElementRunSpace builds the RegulatorNode used during a run.
 */
using Dorvetec.DorvetecEnums;
using Storage;
using LogExpressions;
using App.Experiments;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Resources2
{
	/// <summary>
	/// Defines the property instances of a Regulator element.
	/// </summary>
	internal class RegulatorElement2 : ModelElement
	{
		#region PropertyIndices
		//These indices must be consistent with RegulatorDefinition.
		private EnumGridProperty flowRateUnitType;
		private NumericExpression initialMaximumFlowRate;
		private NumericExpression initialOutputYieldFactor;
		private EntityProperty initialDesiredOutputEntityType;
		private EnumGridProperty flowRequestRankingRule;
		private NumericExpression flowRequestRankingExpression;
		private EnumGridProperty inputFlowControlMode;
		private EnumGridProperty flowMergeMatchingRule;
		private EnumGridProperty flowMergeAllocationRule;
		private NumericExpression flowMergeProportionExpression;
		private EnumGridProperty initiallyEnabled;
		#endregion

		/// <summary>
		/// Each getter returns the reference stored by BindPropertyInstanceReferences, and the
		/// field holds null until that method has run.
		/// </summary>
		public EnumGridProperty GetFlowRateUnitType()
		{
			return flowRateUnitType;
		}

		public NumericExpression GetInitialMaximumFlowRate()
		{
			return initialMaximumFlowRate;
		}

		public NumericExpression GetInitialOutputYieldFactor()
		{
			return initialOutputYieldFactor;
		}

		public EntityProperty GetInitialDesiredOutputEntityType()
		{
			return initialDesiredOutputEntityType;
		}

		public EnumGridProperty GetFlowRequestRankingRule()
		{
			return flowRequestRankingRule;
		}

		public NumericExpression GetFlowRequestRankingExpression()
		{
			return flowRequestRankingExpression;
		}

		public EnumGridProperty GetInputFlowControlMode()
		{
			return inputFlowControlMode;
		}

		public EnumGridProperty GetFlowMergeMatchingRule()
		{
			return flowMergeMatchingRule;
		}

		public EnumGridProperty GetFlowMergeAllocationRule()
		{
			return flowMergeAllocationRule;
		}

		public NumericExpression GetFlowMergeProportionExpression()
		{
			return flowMergeProportionExpression;
		}

		public EnumGridProperty GetInitiallyEnabled()
		{
			return initiallyEnabled;
		}

		public RegulatorElement2(RegulatorDefinition definition, string name, ElementScope scope) :
			base(definition, name, scope)
		{
		}

		/// <summary>
		/// The method starts at the index where the base class stopped and returns the index just
		/// past the eleven regulator properties. An explicit cast throws if a change in the
		/// definition's order puts a different property type at a position.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			//Link property instances
			index = base.BindPropertyInstanceReferences(index);
			flowRateUnitType = (EnumGridProperty)propertyGroup[index++];
			initialMaximumFlowRate = (NumericExpression)propertyGroup[index++];
			initialOutputYieldFactor = (NumericExpression)propertyGroup[index++];
			initialDesiredOutputEntityType = (EntityProperty)propertyGroup[index++];
			flowRequestRankingRule = (EnumGridProperty)propertyGroup[index++];
			flowRequestRankingExpression = (NumericExpression)propertyGroup[index++];
			inputFlowControlMode = (EnumGridProperty)propertyGroup[index++];
			flowMergeMatchingRule = (EnumGridProperty)propertyGroup[index++];
			flowMergeAllocationRule = (EnumGridProperty)propertyGroup[index++];
			flowMergeProportionExpression = (NumericExpression)propertyGroup[index++];
			initiallyEnabled = (EnumGridProperty)propertyGroup[index++];
			return index;
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run)
		{
			// Passes this element to the node, together with its parent run space and the model
			// run.
			return new RegulatorNode(parent, run, this);
		}

		public override int IconIndex
		{
			get
			{
				return 19;
			}
		}

		public override UnitType GetUnits()
		{
			// The cast reinterprets the numeric value of the FlowRateUnitType enum as a UnitType.
			// The result is only the intended unit if the two enums use matching numeric values.
			return (UnitType)GetFlowRateUnitType().enumValue;
		}
	}
}
