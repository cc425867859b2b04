/*
 * Adapts two run-time collections to ITableSource so expressions can list, count and take the
 * first or last of their elements. FunctionItemProvider reads an EntryQueue obtained from a
 * delegate on each call, while TokenItemProvider reads the tokens of a run space it casts to
 * StepSequence. Both report ElementReference as the result type, accept any run space in IsValid,
 * and return ExpressionValue.NothingValue when there is no first or last item.
 */
using System.Collections.Generic;
using Constraints;
using Definitions;
using Expressions2;
using Hosting;
using Routing;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Recording
{
    /// <summary>
    /// The queue is fetched again on every call, so results follow the queue's current state; a
    /// null delegate or a null queue behaves as an empty queue.
    /// </summary>
    internal sealed class FunctionItemProvider<T> : ITableSource where T : ElementRunSpace
    {
        private readonly System.Func<ElementRunSpace, EntryQueue<T>> getQueue;
        private readonly string name;
        private readonly Dorvetec.ExpressionResultType resultTypeHint;
        private readonly Dorvetec.ElementIconIndex iconIndex;
        public FunctionItemProvider(string name, Dorvetec.ElementIconIndex iconIndex, System.Func<ElementRunSpace, EntryQueue<T>> getQueue)
        {
            this.getQueue = getQueue;
            this.name = name;
            resultTypeHint = Dorvetec.ExpressionResultType.ElementReference;
            this.iconIndex = iconIndex;
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        public Dorvetec.ExpressionResultType ExpressionResultTypeHint
        {
            get
            {
                return resultTypeHint;
            }
        }
        public Dorvetec.ElementIconIndex ElementIconIndex
        {
            get
            {
                return iconIndex;
            }
        }
        public bool IsValid(ElementRunSpace runSpace)
        {
            return true;
        }
        public IEnumerable<ExpressionValue> GetItems(ElementRunSpace runSpace)
        {
            EntryQueue<T> queue = getQueue?.Invoke(runSpace);
            if (queue == null)
            {
                yield break;
            }
            // Count() is read again on each pass, and each entry's item is converted through
            // ElementRunSpace to an ExpressionValue.
            for (int index = 0; index < queue.Count(); index++)
            {
                yield return (ExpressionValue)(ElementRunSpace)queue.GetAt(index).GetItem();
            }
        }
        public ExpressionValue GetFirstItem(ElementRunSpace runSpace)
        {
            EntryQueue<T> queue = getQueue?.Invoke(runSpace);
            // A missing queue, a null head or a null item all lead to NothingValue below.
            T item = (T)queue?.Head()?.GetItem();
            if ((object)item == null)
            {
                return ExpressionValue.NothingValue;
            }
            return (ExpressionValue)(ElementRunSpace)item;
        }
        public ExpressionValue GetLastItem(ElementRunSpace runSpace)
        {
            EntryQueue<T> queue = getQueue?.Invoke(runSpace);
            T item = (T)queue?.Tail()?.GetItem();
            if ((object)item == null)
            {
                return ExpressionValue.NothingValue;
            }
            return (ExpressionValue)(ElementRunSpace)item;
        }
        public int GetItemCount(ElementRunSpace runSpace)
        {
            EntryQueue<T> queue = getQueue?.Invoke(runSpace);
            if (queue == null)
            {
                return 0;
            }
            return queue.Count();
        }
    }
    /// <summary>
    /// The run space must be a StepSequence; the cast through object throws InvalidCastException at
    /// run time for any other type.
    /// </summary>
    internal sealed class TokenItemProvider : ITableSource
    {
        private readonly string name = "Tokens In Process";
        private readonly Dorvetec.ExpressionResultType resultTypeHint = Dorvetec.ExpressionResultType.ElementReference;
        private readonly Dorvetec.ElementIconIndex iconIndex = Dorvetec.ElementIconIndex.Token;
        public string Name
        {
            get
            {
                return name;
            }
        }
        public Dorvetec.ExpressionResultType ExpressionResultTypeHint
        {
            get
            {
                return resultTypeHint;
            }
        }
        public Dorvetec.ElementIconIndex ElementIconIndex
        {
            get
            {
                return iconIndex;
            }
        }
        public bool IsValid(ElementRunSpace runSpace)
        {
            return true;
        }
        public IEnumerable<ExpressionValue> GetItems(ElementRunSpace runSpace)
        {
            StepSequence.TokenEnumerator tokens = ((StepSequence)(object)runSpace).GetTokenEnumerator();
            try
            {
                while (tokens.MoveNext())
                {
                    TokenRunSpace2 token = tokens.Current;
                    // Tokens without traceInfo are skipped here, while GetFirstItem, GetLastItem
                    // and GetItemCount take the sequence's tokens without that filter.
                    if (token.traceInfo == null)
                    {
                        continue;
                    }
                    yield return (ExpressionValue)(ElementRunSpace)token;
                }
            }
            finally
            {
                // Runs when the loop finishes or when the caller disposes the iterator early,
                // releasing the token enumerator in both cases.
                tokens.Dispose();
            }
        }
        public ExpressionValue GetFirstItem(ElementRunSpace runSpace)
        {
            TokenRunSpace2 token = ((StepSequence)(object)runSpace).FirstToken();
            if (token == null)
            {
                return ExpressionValue.NothingValue;
            }
            return (ExpressionValue)(ElementRunSpace)token;
        }
        public ExpressionValue GetLastItem(ElementRunSpace runSpace)
        {
            TokenRunSpace2 token = ((StepSequence)(object)runSpace).LastToken();
            if (token == null)
            {
                return ExpressionValue.NothingValue;
            }
            return (ExpressionValue)(ElementRunSpace)token;
        }
        public int GetItemCount(ElementRunSpace runSpace)
        {
            return ((StepSequence)(object)runSpace).TokenCount();
        }
    }
}
