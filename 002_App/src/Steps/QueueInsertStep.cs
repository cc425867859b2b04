/*
 * Inserts a resolved object into a queue state when a token runs the step, then sends the token on
 * through the primary exit. Execute resolves the queue from QueueStateName and the object from
 * ObjectType and Object. It refuses insertion when the queue's CanInsert is false or the queue
 * already holds the object. RankPlacement sets the position only when that expression has a value.
 */
using AllocationModel;
using Calendars;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using Routing;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps
{
	/// <summary>
	/// Runtime step whose definition type is InsertStep. Its four fields are found by name at bind
	/// time and stay null when a name is absent or the property found has another type.
	/// </summary>
	internal class QueueInsertStep : SeededDefinitionBase<InsertStep>
	{
		private ConnectionArgument queueStateName;
		private EnumGridProperty objectType;
		private ElementPropertyInstance objectReference;
		private NumericExpression rankPlacement;

		public QueueInsertStep(string instanceName, ServiceContainer services)
			: base(instanceName, services)
		{
		}

		protected override void BindToPropertyInstances()
		{
			this.SetQueueStateName((object)propertyGroup.Find(p => p.Name == "QueueStateName", FactoryFlag.Flag0) as ConnectionArgument);
			this.SetObjectType((object)propertyGroup.Find(p => p.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty);
			this.SetObject((object)propertyGroup.Find(p => p.Name == "Object", FactoryFlag.Flag0) as ElementPropertyInstance);
			this.SetRankPlacement((object)propertyGroup.Find(p => p.Name == "RankPlacement", FactoryFlag.Flag0) as NumericExpression);

			// Always call this base method after the property bindings.
			base.BindToPropertyInstances();
		}

		public ConnectionArgument GetQueueStateName()
		{
			return queueStateName;
		}

		private void SetQueueStateName(ConnectionArgument value)
		{
			queueStateName = value;
		}

		public EnumGridProperty GetObjectType()
		{
			return objectType;
		}

		private void SetObjectType(EnumGridProperty value)
		{
			objectType = value;
		}

		public ElementPropertyInstance GetObject()
		{
			return objectReference;
		}

		private void SetObject(ElementPropertyInstance value)
		{
			objectReference = value;
		}

		public NumericExpression GetRankPlacement()
		{
			return rankPlacement;
		}

		private void SetRankPlacement(NumericExpression value)
		{
			rankPlacement = value;
		}

		public override void Execute(TokenRunSpace2 context)
		{
			// A queue that does not resolve is skipped without any error. An object that does not
			// resolve is skipped the same way, and both cases still reach the exit.
			EntityKind q = ElementResolver.ResolveTyped( ( ExecutionContext )context, this.GetQueueStateName() );
			if( q != null )
			{
				if( q.CanInsert )
				{
					ObjectRunSpace queuedEntity = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>( ( ExecutionContext )context, this.GetObjectType(), ( PropertyInstance )this.GetObject(), false, false );
					if( queuedEntity != null )
					{
						// Contains is checked before inserting, so this step never adds an object
						// the queue already holds. A duplicate is reported as an error in context
						// instead.
						if( !q.Contains( queuedEntity ) )
						{
							// When RankPlacement has a value, the insert also receives the context
							// and that expression. Otherwise it uses the overload that takes only
							// the link and the current time.
							if( this.GetRankPlacement().HasValueFor( ( ExecutionContext )context, context.ParentRunSpace ) == 1 )
								q.InsertQueueItem( ( QueueItemLink )( ( ElementRunSpace )context ).GetRunContext().objectPopulation.Acquire( queuedEntity ), context.GetModelContext().CurrentHours(), ( ExecutionContext )context, this.GetRankPlacement() );
							else
								q.InsertQueueItem( ( QueueItemLink )( ( ElementRunSpace )context ).GetRunContext().objectPopulation.Acquire( queuedEntity ), context.GetModelContext().CurrentHours() );

							// The traced position is read with IndexOf after the insert, so it
							// reflects where the object actually landed.
							if( context.TraceFlag )
								context.traceMethod( context, ScopeKind.Scope0, string.Format( ResourceStrings.TraceInsertStepInsertedObject(), queuedEntity.HierarchicalName, q.GetHierarchicalName(), q.IndexOf( queuedEntity ) ) );
						}
						else
							ErrorReporter.ReportErrorInContext( ( ExecutionContext )context, string.Format( ResourceStrings.ErrorInsertStepObjectAlreadyInsertedInQueue(), queuedEntity.HierarchicalName, q.GetHierarchicalName() ) );
					}
				}
				else
					ErrorReporter.ReportPropertyError( ( ExecutionContext )context, ( PropertyInstance )this.GetQueueStateName(), string.Format( ResourceStrings.ErrorInsertStepCannotInsertIntoNonInsertableQueue(), q.GetHierarchicalName() ) );
			}

			// No branch above returns early. Each one falls through to this primary exit call.
			PrimaryExit.Execute( context, false );
		}
	}
}
