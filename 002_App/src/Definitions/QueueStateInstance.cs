/*
 * Connects a QueueStateDefinition<T> to run time: for each element run space it creates a
 * QueueState<T> bound to this instance.
 */
using Bindings;
using Hosting;
using ModelElements;
using Properties;

namespace Definitions;

internal class QueueStateInstance<T> : QueueStateInstanceBase
    where T : class
{
    public QueueStateInstance(QueueStateDefinition<T> definition, StateTableList propertyManager) : base(definition, propertyManager)
    {
    }

    public override StateInstance CreateStateRunSpace(LogExpressions.ElementRunSpace runSpace)
    {
        return new QueueState<T>(this, runSpace);
    }
}
