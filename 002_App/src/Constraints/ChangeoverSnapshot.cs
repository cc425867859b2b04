/*
 * Immutable record of one changeover: the operation, the element it switches from and to, the
 * resource's changeover run space and the duration the caller computed. The accessors only return
 * the stored fields, and the start time is stamped once when the value is built.
 */
using App.Inventory;
using Definitions;
using Storage;

namespace Constraints;

internal struct ChangeoverSnapshot
{
    private readonly TokenRunSpace2 operation;

    private readonly ObjectRunSpace fromElement;

    private readonly ChangeoverRunSpace resourceState;

    private readonly ObjectRunSpace toElement;

    private readonly double changeoverTime;

    private readonly double startTime;

    public ChangeoverSnapshot(TokenRunSpace2 operation, ObjectRunSpace fromElement, ChangeoverRunSpace resourceState, ObjectRunSpace toElement, double changeoverTime)
    {
        this.operation = operation;
        this.fromElement = fromElement;
        this.resourceState = resourceState;
        this.toElement = toElement;
        this.changeoverTime = changeoverTime;
        // The start time comes from the operation's model clock at construction, so a snapshot
        // built after the changeover began records the later time.
        startTime = operation.GetModelContext().CurrentHours();
    }

    public readonly TokenRunSpace2 Operation()
    {
        return operation;
    }

    public readonly ObjectRunSpace FromElement()
    {
        return fromElement;
    }

    public readonly ChangeoverRunSpace ResourceState()
    {
        return resourceState;
    }

    public readonly ObjectRunSpace ToElement()
    {
        return toElement;
    }

    public readonly double ChangeoverTime()
    {
        return changeoverTime;
    }

    public readonly double StartTime()
    {
        return startTime;
    }
}
