/*
 * TaskStateNames turns the seven TaskState values into their enum names, which are computed once
 * into static fields, and can pass all seven to a ConversionContext through Intern.
 * DisposableGroup bundles several IDisposable objects so that one Dispose call releases them all,
 * in reverse of the order given. It collects failures instead of stopping at the first one.
 */
using System;
using System.Collections.Generic;
using Dorvetec.Engine.TaskSequences;

namespace ComponentExtensions
{
    internal static class TaskStateNames
    {
        public static string InactiveName()
        {
            return inactiveName;
        }
        public static string NotReadyName()
        {
            return notReadyName;
        }
        public static string ExecutingName()
        {
            return executingName;
        }
        public static string SuspendedName()
        {
            return suspendedName;
        }
        public static string ConstrainedName()
        {
            return constrainedName;
        }
        public static string FinishedName()
        {
            return finishedName;
        }
        public static string CancelledName()
        {
            return cancelledName;
        }

        /// <summary>
        /// Any value outside the seven listed states yields an empty string rather than an
        /// exception.
        /// </summary>
        public static string GetStateName(Dorvetec.Engine.TaskSequences.TaskState state)
        {
            switch (state)
            {
                case TaskState.Inactive: return InactiveName();
                case TaskState.NotReady: return NotReadyName();
                case TaskState.Executing: return ExecutingName();
                case TaskState.Suspended: return SuspendedName();
                case TaskState.Constrained: return ConstrainedName();
                case TaskState.Finished: return FinishedName();
                case TaskState.Cancelled: return CancelledName();
                
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Passes each of the seven cached names to Intern, one call per state.
        /// </summary>
        public static void AddAllStateNames(ConversionContext context)
        {
            context.Intern(InactiveName());
            context.Intern(NotReadyName());
            context.Intern(ExecutingName());
            context.Intern(SuspendedName());
            context.Intern(ConstrainedName());
            context.Intern(FinishedName());
            context.Intern(CancelledName());
        }

        /// <summary>
        /// Computed once from the enum names when the class is first used, so each accessor returns
        /// the same string instance on every call.
        /// </summary>
        private static readonly string inactiveName = Dorvetec.Engine.TaskSequences.TaskState.Inactive.ToString();
        private static readonly string notReadyName = Dorvetec.Engine.TaskSequences.TaskState.NotReady.ToString();
        private static readonly string executingName = Dorvetec.Engine.TaskSequences.TaskState.Executing.ToString();
        private static readonly string suspendedName = Dorvetec.Engine.TaskSequences.TaskState.Suspended.ToString();
        private static readonly string constrainedName = Dorvetec.Engine.TaskSequences.TaskState.Constrained.ToString();
        private static readonly string finishedName = Dorvetec.Engine.TaskSequences.TaskState.Finished.ToString();
        private static readonly string cancelledName = Dorvetec.Engine.TaskSequences.TaskState.Cancelled.ToString();
    }

    internal sealed class DisposableGroup : IDisposable
    {
        private readonly IDisposable[] items;

        /// <summary>
        /// Keeps the caller's array itself rather than a copy; null entries are allowed and are
        /// skipped when disposing.
        /// </summary>
        public DisposableGroup(params IDisposable[] disposeables)
        {
            items = disposeables;
        }

        public void Dispose()
        {
            List<Exception> exceptions = null;

            // Runs from the last item to the first, so items are released in reverse of the order
            // given, and a throwing item does not stop the rest.
            for (int i = items.Length - 1; i >= 0; --i)
            {
                var disposable = items[i];
                try
                {
                    disposable?.Dispose();
                }
                catch (Exception ex1)
                {
                    if (exceptions == null)
                        exceptions = new List<Exception>();
                    exceptions.Add(ex1);
                }
            }

            // Failures are rethrown together only after every item was tried; even a single
            // failure arrives wrapped in an AggregateException.
            if (exceptions?.Count > 0)
                throw new AggregateException(exceptions.ToArray());
        }
    }
}
