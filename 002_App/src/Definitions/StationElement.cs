/*
 * Holds one station's property values and creates its run-time Station2 object. After the base
 * class binds its own properties, BindPropertyInstanceReferences fills the sixteen fields by
 * position from the property group, in the order StationDefinition adds them to its root group,
 * and the fields are read through public accessors. When loading older files, it also sets the
 * redirect type before the base loading logic runs.
 */
namespace Definitions
{
	class StationElement : LogExpressions.ModelElement
	{
		/// <summary>
		/// These fields stay null until BindPropertyInstanceReferences assigns them. Anything that
		/// reads them earlier gets null.
		/// </summary>
		private Storage.NumericExpression initialCapacity;
		private Storage.EnumGridProperty entryRankingRule;
		private Storage.NumericExpression entryRankingExpression;
		private Properties.SequenceRule entryDynamicSelectionRule;
		private Storage.EnumGridProperty balkEnteringDecisionType;
		private Storage.NumericExpression balkConditionOrProbability;
		private LogExpressions.ElementPropertyInstance onBalkedEnteringProcess;
		private Storage.EnumGridProperty redirectLocationType;
		private LogExpressions.ElementPropertyInstance redirectStationName;
		private ModelElements.ModelObjectProperty redirectExternalNodeName;
		private Storage.EnumGridProperty contentsRankingRule;
		private Storage.NumericExpression contentsRankingExpression;
		private Tables.RepeatGroup renegeTriggers;
		private LogExpressions.ElementPropertyInstance parentCostCenter;
		private Storage.NumericExpression costPerUse;
		private Storage.NumericExpression holdingCostRate;

		/// <summary>
		/// Each accessor pair below reads or writes one field. The setters are private, so
		/// BindPropertyInstanceReferences is the only code here that assigns the fields.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public Storage.NumericExpression InitialCapacity()
		{
			return initialCapacity;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetInitialCapacity(Storage.NumericExpression value)
		{
			initialCapacity = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.EnumGridProperty EntryRankingRule()
		{
			return entryRankingRule;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetEntryRankingRule(Storage.EnumGridProperty value)
		{
			entryRankingRule = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.NumericExpression EntryRankingExpression()
		{
			return entryRankingExpression;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetEntryRankingExpression(Storage.NumericExpression value)
		{
			entryRankingExpression = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Properties.SequenceRule EntryDynamicSelectionRule()
		{
			return entryDynamicSelectionRule;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetEntryDynamicSelectionRule(Properties.SequenceRule value)
		{
			entryDynamicSelectionRule = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.EnumGridProperty BalkEnteringDecisionType()
		{
			return balkEnteringDecisionType;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetBalkEnteringDecisionType(Storage.EnumGridProperty value)
		{
			balkEnteringDecisionType = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.NumericExpression BalkConditionOrProbability()
		{
			return balkConditionOrProbability;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetBalkConditionOrProbability(Storage.NumericExpression value)
		{
			balkConditionOrProbability = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public LogExpressions.ElementPropertyInstance OnBalkedEnteringProcess()
		{
			return onBalkedEnteringProcess;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetOnBalkedEnteringProcess(LogExpressions.ElementPropertyInstance value)
		{
			onBalkedEnteringProcess = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.EnumGridProperty RedirectLocationType()
		{
			return redirectLocationType;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetRedirectLocationType(Storage.EnumGridProperty value)
		{
			redirectLocationType = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public LogExpressions.ElementPropertyInstance RedirectStationName()
		{
			return redirectStationName;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetRedirectStationName(LogExpressions.ElementPropertyInstance value)
		{
			redirectStationName = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ModelElements.ModelObjectProperty RedirectExternalNodeName()
		{
			return redirectExternalNodeName;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetRedirectExternalNodeName(ModelElements.ModelObjectProperty value)
		{
			redirectExternalNodeName = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.EnumGridProperty ContentsRankingRule()
		{
			return contentsRankingRule;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetContentsRankingRule(Storage.EnumGridProperty value)
		{
			contentsRankingRule = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.NumericExpression ContentsRankingExpression()
		{
			return contentsRankingExpression;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetContentsRankingExpression(Storage.NumericExpression value)
		{
			contentsRankingExpression = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Tables.RepeatGroup RenegeTriggers()
		{
			return renegeTriggers;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetRenegeTriggers(Tables.RepeatGroup value)
		{
			renegeTriggers = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public LogExpressions.ElementPropertyInstance OnRenegedProcess()
		{
			return parentCostCenter;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetParentCostCenter(LogExpressions.ElementPropertyInstance value)
		{
			parentCostCenter = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.NumericExpression RenegeWaitDuration()
		{
			return costPerUse;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetCostPerUse(Storage.NumericExpression value)
		{
			costPerUse = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Storage.NumericExpression RenegeConditionOrProbability()
		{
			return holdingCostRate;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetHoldingCostRate(Storage.NumericExpression value)
		{
			holdingCostRate = value;
		}

		/// <summary>
		/// Passes straight to the base class. The property fields are filled later by binding, not
		/// here.
		/// </summary>
		public StationElement(StationDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// The base consumes its own property entries first and returns the next free index. This
		/// method then casts sixteen consecutive entries into the fields and returns the index
		/// after them. For example, if the base returns 5, initialCapacity comes from
		/// propertyGroup[5], holdingCostRate from propertyGroup[20], and the method returns 21. An
		/// entry of the wrong type throws InvalidCastException.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);
			this.SetInitialCapacity((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetEntryRankingRule((Storage.EnumGridProperty)this.propertyGroup[index++]);
			this.SetEntryRankingExpression((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetEntryDynamicSelectionRule((Properties.SequenceRule)this.propertyGroup[index++]);
			this.SetBalkEnteringDecisionType((Storage.EnumGridProperty)this.propertyGroup[index++]);
			this.SetBalkConditionOrProbability((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetOnBalkedEnteringProcess((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			this.SetRedirectLocationType((Storage.EnumGridProperty)this.propertyGroup[index++]);
			this.SetRedirectStationName((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			this.SetRedirectExternalNodeName((ModelElements.ModelObjectProperty)this.propertyGroup[index++]);
			this.SetContentsRankingRule((Storage.EnumGridProperty)this.propertyGroup[index++]);
			this.SetContentsRankingExpression((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetRenegeTriggers((Tables.RepeatGroup)this.propertyGroup[index++]);
			this.SetParentCostCenter((LogExpressions.ElementPropertyInstance)this.propertyGroup[index++]);
			this.SetCostPerUse((Storage.NumericExpression)this.propertyGroup[index++]);
			this.SetHoldingCostRate((Storage.NumericExpression)this.propertyGroup[index++]);
			// The returned index marks where these entries end, so an override can continue
			// binding after them.
			return index;
		}

		public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace parent, App.Experiments.ModelRun run)
		{
			// Builds a new Station2 for each call, tied to the given parent run space, the model
			// run and this element.
			return new Station2(parent, run, this);
		}

		public override int IconIndex
		{
			get
			{
				return 10;
			}
		}

		public override void LoadOldDefaultValuesForLoadFrom(Xml.XmlReadContext context)
		{
			// For files whose version is below 143, the redirect type is set to the Station enum
			// name instead of the definition default None. This runs before the base loading
			// logic.
			if (context.GetFileVersion() < 143)
			{
				// This reads the redirectLocationType field through its accessor, so binding must
				// already have run. Otherwise the accessor returns null and the assignment throws
				// NullReferenceException.
				this.RedirectLocationType().StringValue = Dorvetec.DorvetecEnums.StationRedirectLocationType.Station.ToString();
			}
			// The base loading logic runs only after the version-specific default has been
			// applied.
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
	}
}
