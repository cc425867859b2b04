/*
 * Lets a travelling entity visit the transfer node that owns this step: the entity's visiting-node
 * process, if it resolves to an alternate, runs as a spawned token that the current token waits
 * on, and the primary exit then follows in each case.
 */
using Bindings;
using Constraints;
using Nodes;
using Properties;
using Resources2;
using Definitions;
using c = Dorvetec.Containers;
using e = Dorvetec.DorvetecEnums;

namespace Steps2
{
 [c.StepCategory("Transporter")]
 internal class VisitNodeStep : Definitions.SingletonStepDefinition<VisitNodeStep> 	 {
  public VisitNodeStep(ServiceContainer y) : base("VisitNode", y, null) 
  {
   this.SetDescription(global::Localization.ResourceStrings.StepDescriptionVisitNode());
  }

  public override ObjectInstance CreateInstance(string y)
  {
   return new VisitNodeInstance(y, Context);
  }

 }

 internal class VisitNodeInstance : Definitions.SeededDefinitionBase<VisitNodeStep> 	 {
  public VisitNodeInstance(string y, ServiceContainer z) : base(y, z) 
  {
  }

  public override void Execute(Definitions.TokenRunSpace2 y)
  {
   TravelingEntity z = ElementResolver.ResolveElement<TravelingEntity>(y, ElementResolver.ObjectType.AssociatedObject, null, false, false);
   TransferNode aa = ElementResolver.ResolveElement<TransferNode>(y, ElementResolver.ObjectType.ParentObject, null, false, false);
   // If either the entity or the node is missing, the step simply continues.
   if (z == null || aa == null)
   {
	PrimaryExit.Execute(y, false);
	return;
   }
   // A location mismatch is reported as an error, but execution goes on to visit the node anyway.
   if ((object)z.CurrentNode != (object)aa)
   {
	ErrorReporter.ReportErrorInContext(y, string.Format(global::Localization.ResourceStrings.ErrorVisitNodeStepEntityLocationNotNode(), z.HierarchicalName, aa.HierarchicalName));
   }
   StepSequence ab = z.GetVisitingNodeProcess();
   if (ab != null && ab.ResolvesToAlternate())
   {
	// The spawned token receives the entity, the node and the entity's table row references.
	TokenRunSpace2 ac = ab.SpawnToken(y, null, z, aa, null, null, z.tableRowReferences);
	// The waiter is registered before ProcessToken runs, so the child token is already tied to
	// this token when it starts.
	y.AddWaiter(ac, null);
	if (y.TraceFlag)
	{
	 string ad = string.Format(global::Localization.ResourceStrings.TraceVisitNodeStepExecutingOnVisitingNodeProcess(), ab.HierarchicalName);
	 y.traceMethod(y, global::Localization.ScopeKind.Scope0, ad);
	}
	ab.ProcessToken(ac);
   }
   PrimaryExit.Execute(y, false);
  }

 }
}
