namespace Recording
{
	/// <summary>
	/// A pool of queue entries for one item type; the run keeps one per type (ModelRun.GetPool),
	/// so queues of the same item type share their free entries.
	/// </summary>
	internal interface IEntryPool
	{
	}
}
