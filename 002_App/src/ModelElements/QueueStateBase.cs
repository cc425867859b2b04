/*
 * Abstract definition for queue state variables: it adds the queue type and insert and remove
 * permissions, and never lets table values be kept between runs.
 */
using Bindings;

namespace ModelElements;

internal abstract class QueueStateBase : StateVariableDefinition
{
    public QueueStateBase(string name, bool defaultIncludeInResults, bool defaultIncludeToolTip) :
        base(name, defaultIncludeInResults, defaultIncludeToolTip)
    {
    }

    public override bool AllowKeepTableValuesBetweenRuns => false;

    public abstract Dorvetec.Containers.QueueStateType QueueStateType { get; }
    public abstract bool CanInsert { get; set; }
    public abstract bool CanRemove { get; set; }
}
