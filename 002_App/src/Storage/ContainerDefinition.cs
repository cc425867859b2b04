namespace Storage
{
	using App.Experiments;
	using LogExpressions;

	/// <summary>
	/// Container element of an object: a holder whose contents are measured at two levels (volume
	/// and weight), each with a capacity and a process run when the level fills or empties. Its run
	/// space is a <see cref="ContainerRunSpace"/>.
	/// </summary>
	internal class ContainerDefinition : ModelElement
	{
		[System.Runtime.CompilerServices.SpecialName]
		public EnumGridProperty QueueRankingExpression()
		{
			return queueRankingRule;
		}

		private EnumGridProperty queueRankingRule;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetQueueRankingRule(EnumGridProperty value)
		{
			queueRankingRule = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public NumericExpression QueueRankingMode()
		{
			return queueRankingExpression;
		}

		private NumericExpression queueRankingExpression;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetQueueRankingExpression(NumericExpression value)
		{
			queueRankingExpression = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public NumericExpression LevelOneCapacity()
		{
			return levelOneCapacity;
		}

		private NumericExpression levelOneCapacity;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetLevelOneCapacity(NumericExpression value)
		{
			levelOneCapacity = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public NumericExpression LevelTwoCapacity()
		{
			return levelTwoCapacity;
		}

		private NumericExpression levelTwoCapacity;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetLevelTwoCapacity(NumericExpression value)
		{
			levelTwoCapacity = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ElementPropertyInstance LevelOneFullWorkflow()
		{
			return levelOneFullWorkflow;
		}

		private ElementPropertyInstance levelOneFullWorkflow;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetLevelOneFullWorkflow(ElementPropertyInstance value)
		{
			levelOneFullWorkflow = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ElementPropertyInstance LevelOneEmptyWorkflow()
		{
			return levelOneEmptyWorkflow;
		}

		private ElementPropertyInstance levelOneEmptyWorkflow;
		[System.Runtime.CompilerServices.SpecialName]
		private void SetLevelOneEmptyWorkflow(ElementPropertyInstance value)
		{
			levelOneEmptyWorkflow = value;
		}

		public ContainerDefinition(Hosting.ElementDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// Reads the properties right after the base ones, in order: ranking rule, ranking
		/// expression, the two capacities, then the full and empty processes. Each index must line
		/// up with what the definition registers, or the casts fail.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);

			SetQueueRankingRule((EnumGridProperty)this.propertyGroup[index++]);
			SetQueueRankingExpression((NumericExpression)this.propertyGroup[index++]);
			SetLevelOneCapacity((NumericExpression)this.propertyGroup[index++]);
			SetLevelTwoCapacity((NumericExpression)this.propertyGroup[index++]);
			SetLevelOneFullWorkflow((ElementPropertyInstance)this.propertyGroup[index++]);
			SetLevelOneEmptyWorkflow((ElementPropertyInstance)this.propertyGroup[index++]);

			return index;
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace objectRunSpace, ModelRun modelRun)
		{
			return new ContainerRunSpace(objectRunSpace, modelRun, this);
		}

		public override int IconIndex => 12;
	}
}
