/*
 * IVisitRequest carries a reason, a priority and an expression, and answers two eligibility
 * checks, with plan selection also taking a ColumnValue. It is then told when a request is
 * accepted, completed or cancelled. IStringValueSource exposes one string.
 */
namespace PropertyGrid;

using Definitions;
using Nodes;

internal interface IVisitRequest
{
    VisitReason VisitRequestReason { get; }
    double VisitRequestPriority { get; }
    TransferNode VisitExpression { get; }

    bool IsEligibleForPlanVisitSelection(TokenRunSpace2 tokenRunSpace, TravelingEntity associatedObjectRunSpace, ColumnValue steppers);
    bool IsEligibleForSelectVisitSelection(TokenRunSpace2 tokenRunSpace, TravelingEntity associatedObjectRunSpace);
    void NotifyVisitRequestAccepted(TokenRunSpace2 tokenRunSpace, TravelingEntity associatedObjectRunSpace);
    void NotifyVisitRequestCompleted();
    void NotifyVisitRequestCancelled();
}

internal interface IStringValueSource
{
    string PropertyStringValue { get; }
}
