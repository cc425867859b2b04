using System.Collections.Generic;
using App.Experiments;
using Storage;

namespace Allocation
{
	/// <summary>
	/// Keeps the released stock quants of one run, the candidates that stock selection picks from,
	/// for reuse. The run's <see cref="StockFactory"/> takes quants from here and gives them back
	/// when their last reference is dropped.
	/// </summary>
	internal sealed class StockCandidatePool
	{
		private readonly ModelRun modelRun;

		private readonly Stack<ExecutionArgs> inactiveQuants = new Stack<ExecutionArgs>();

		public StockCandidatePool(ModelRun modelRun)
		{
			this.modelRun = modelRun;
		}

		/// <summary>
		/// The most recently released quant, or a new one of the StockQuant element; the caller
		/// initializes it.
		/// </summary>
		internal ExecutionArgs Acquire(ObjectRunSpace parent, StockQuantElement element)
		{
			if (inactiveQuants.Count == 0)
			{
				return new ExecutionArgs(parent, modelRun, element);
			}
			return inactiveQuants.Pop();
		}

		internal void Release(ExecutionArgs quant)
		{
			inactiveQuants.Push(quant);
		}
	}
}
