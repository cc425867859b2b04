/*
 * Defines two abstract bases for queue states: a definition-side state variable built from a queue
 * state definition and state tables, and a run-time queue instance contract that subclasses
 * implement. The instance contract covers inserting, removing, locating and counting queued
 * objects, plus events raised on insert and remove. The context-taking remove overloads drop the
 * context and forward to the context-free abstract ones.
 */
using System.Collections.Generic;
using Routing;
using Calendars;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace ModelElements
{
    abstract class QueueStateInstanceBase : Bindings.StateVariable2
    {
        public QueueStateInstanceBase(QueueStateBase definition, Properties.StateTableList tables) : base(definition, tables)
        {
        }

    }

    /// <summary>
    /// Its constructor takes a QueueStateInstanceBase as definition and an ElementRunSpace as
    /// owner, passing both unchanged to the base.
    /// </summary>
    abstract class EntityKind : Bindings.StateInstance, GalteZa.IQueueState, GalteZa.IState
    {
        public EntityKind(QueueStateInstanceBase definition, LogExpressions.ElementRunSpace owner) : base(definition, owner)
        {
        }
        /// <summary>
        /// Ignores context and calls RemoveQueueItem(index, flag), so subclasses implementing only
        /// the abstract form still serve context-based callers.
        /// </summary>
        public virtual ObjectRunSpace RemoveQueueItem(ExecutionContext context, int index, bool flag) => RemoveQueueItem(index, flag);
        /// <summary>
        /// Same forwarding as the index overload, returning whether the item was removed.
        /// </summary>
        public virtual bool RemoveQueueItem(ExecutionContext context, ObjectRunSpace item, bool flag) => RemoveQueueItem(item, flag);
        public abstract Dorvetec.Containers.QueueStateType QueueStateType { get; }
        public abstract void AddInsertedObjectsToList(List<ObjectRunSpace> list);
        public abstract int IndexOf(ObjectRunSpace item);
        public abstract bool Contains(ObjectRunSpace item);
        public abstract bool CanInsert { get; }
        public abstract bool CanRemove { get; }
        public abstract int NumberInQueue { get; }
        public abstract void InsertQueueItem(QueueItemLink link, double priority);
        /// <summary>
        /// Unlike the two-argument overload, this one also receives a context and expression; how
        /// they affect insertion is left to subclasses.
        /// </summary>
        public abstract void InsertQueueItem(QueueItemLink link, double priority, ExecutionContext context,NumericExpression expression);
        public abstract ObjectRunSpace RemoveQueueItem(int index);
        public abstract ObjectRunSpace RemoveQueueItem(int index, bool flag);
        public abstract bool RemoveQueueItem(ObjectRunSpace item);
        public abstract bool RemoveQueueItem(ObjectRunSpace item, bool flag);
        public abstract double StateValue { get; set; }
        public abstract double TimeWaiting(GalteZa.IExecutionContext context);
        public abstract int IndexOf(GalteZa.IExecutionContext context);
        public abstract event System.EventHandler<EntityEventArgs> QueueItemInserted;
        public abstract event System.EventHandler<ResourceEventArgs> QueueItemRemoved;
    }
}
