/*
 * Holds the bound property instances of one batch activity and creates its run space.
 * BindPropertyInstanceReferences takes instances from the property group by position, in the order
 * BatchActivityDefinition adds their definitions, and the getters pass them to
 * BatchActivityRunSpace and to the definition's functions. The fields stay null until binding has
 * run.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Storage;

namespace Visuals
{
	class BatchActivityElement : global::LogExpressions.ModelElement
	{
		EnumGridProperty durationType;
		NumericExpression duration;
		NumericExpression comparisonExpression;
		NumericExpression durationIfSame;
		NumericExpression durationIfDifferent;
		global::LogExpressions.ChangeoverMatrixDefinition changeoverMatrix;
		NumericExpression batchSize;
		EnumGridProperty materialConsumptionType;
		global::LogExpressions.ElementPropertyInstance consumedMaterialName;
		NumericExpression consumedMaterialQuantity;
		EnumGridProperty materialProductionType;
		global::LogExpressions.ElementPropertyInstance producedMaterialName;
		NumericExpression producedMaterialQuantity;
		NumericExpression resourceUsageCostRate;

		/// <summary>
		/// The base class binds its own instances first and returns the next free index; each field
		/// then takes one slot, so if the base returns 5, durationType gets slot 5,
		/// resourceUsageCostRate slot 18, and 19 is returned for any further binding. A cast fails
		/// if the group's order differs from the definition's.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int nextPropertyInstanceIndex)
		{
			nextPropertyInstanceIndex = base.BindPropertyInstanceReferences(nextPropertyInstanceIndex);
			durationType = (EnumGridProperty)propertyGroup[nextPropertyInstanceIndex++];
			duration = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			comparisonExpression = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			durationIfSame = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			durationIfDifferent = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			changeoverMatrix = (global::LogExpressions.ChangeoverMatrixDefinition)propertyGroup[nextPropertyInstanceIndex++];
			batchSize = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			materialConsumptionType = (EnumGridProperty)propertyGroup[nextPropertyInstanceIndex++];
			consumedMaterialName = (global::LogExpressions.ElementPropertyInstance)propertyGroup[nextPropertyInstanceIndex++];
			consumedMaterialQuantity = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			materialProductionType = (EnumGridProperty)propertyGroup[nextPropertyInstanceIndex++];
			producedMaterialName = (global::LogExpressions.ElementPropertyInstance)propertyGroup[nextPropertyInstanceIndex++];
			producedMaterialQuantity = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			resourceUsageCostRate = (NumericExpression)propertyGroup[nextPropertyInstanceIndex++];
			return nextPropertyInstanceIndex;
		}

		/// <summary>
		/// Each call yields a new run space tied to this element, from which the run space reads
		/// its settings.
		/// </summary>
		public override global::LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace context, global::App.Experiments.ModelRun entityRunSpace)
		{
			return new BatchActivityRunSpace(context, entityRunSpace, this);
		}
		public override int IconIndex => 0;

		#region Properties

		/// <summary>
		/// Getters return the bound instances unchanged; they are null before
		/// BindPropertyInstanceReferences runs.
		/// </summary>
		public EnumGridProperty GetDurationType()
		{
			return durationType;
		}

		public NumericExpression GetDuration()
		{
			return duration;
		}

		public NumericExpression GetComparisonExpression()
		{
			return comparisonExpression;
		}

		public NumericExpression GetDurationIfSame()
		{
			return durationIfSame;
		}

		public NumericExpression GetDurationIfDifferent()
		{
			return durationIfDifferent;
		}

		public global::LogExpressions.ChangeoverMatrixDefinition GetChangeoverMatrix()
		{
			return changeoverMatrix;
		}

		public NumericExpression GetBatchSize()
		{
			return batchSize;
		}

		public EnumGridProperty GetMaterialConsumptionType()
		{
			return materialConsumptionType;
		}

		public global::LogExpressions.ElementPropertyInstance GetConsumedMaterialName()
		{
			return consumedMaterialName;
		}

		public NumericExpression GetConsumedMaterialQuantity()
		{
			return consumedMaterialQuantity;
		}

		public EnumGridProperty GetMaterialProductionType()
		{
			return materialProductionType;
		}

		public global::LogExpressions.ElementPropertyInstance GetProducedMaterialName()
		{
			return producedMaterialName;
		}

		public NumericExpression GetProducedMaterialQuantity()
		{
			return producedMaterialQuantity;
		}

		public NumericExpression GetResourceUsageCostRate()
		{
			return resourceUsageCostRate;
		}

		#endregion

		/// <summary>
		/// Scope is passed straight to the base; BatchActivityDefinition.CreateInstance always
		/// passes private scope.
		/// </summary>
		public BatchActivityElement(BatchActivityDefinition elementType, string entityName, ElementScope scope) : base(elementType, entityName, scope)
		{
		}
	}

}
