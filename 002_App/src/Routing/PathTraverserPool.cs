/*
 * Keeps finished PathTraversers in a last-in-first-out free list threaded through their nextPooled
 * fields. Rent reuses one or creates a new one, then calls Begin. Return resets the traverser and
 * pushes it back.
 */
using App.Experiments;
using Recording;

namespace Routing
{
	internal class PathTraverserPool
	{
		private readonly ModelRun run;
		private PathTraverser firstFree;

		internal PathTraverserPool (ModelRun run)
		{
			this.run = run;
		}

		internal PathTraverser Rent (EntityTransfer transfer)
		{
			PathTraverser linkPath;
			if (firstFree == null) {
				linkPath = new PathTraverser (run);
			} else {
				linkPath = firstFree;
				firstFree = linkPath.GetNextPooled ();
				linkPath.SetNextPooled (null);
			}
			// Begin runs on both new and reused traversers, so every rented object is already
			// bound to the transfer.
			linkPath.Begin (transfer);
			return linkPath;
		}

		internal void Return (PathTraverser traverser)
		{
			traverser.Reset ();
			traverser.SetNextPooled (firstFree);
			firstFree = traverser;
		}
	}
}
