/*
 * Tracks one external replication runner node: its proxy and address, an active replication count
 * set and read without synchronization, and a released flag. Only the first Release call sets the
 * flag and raises the finished handlers, which are added and removed with lock-free
 * compare-and-swap loops.
 */
using DorvetecReplicationRunnerContracts;
using System;
using System.Threading;

namespace ReplicationRunner
{
    class ExternalNodeHandle
	{
		private readonly IExternalReplicationRunnerNode node;

		private readonly string address;

		private int activeReplications = 0;

		private bool released = false;

		private EventHandler finished;

		public ExternalNodeHandle(IExternalReplicationRunnerNode node, string address)
		{
			this.node = node;
			this.address = address;
		}

		public IExternalReplicationRunnerNode GetNode()
		{
			return node;
		}

		public string GetAddress()
		{
			return address;
		}

		public int GetActiveReplications()
		{
			return activeReplications;
		}

		public void SetActiveReplications(int value)
		{
			activeReplications = value;
		}

		public bool IsReleased()
		{
			return released;
		}

		/// <summary>
		/// Calls after the first return early, so the finished handlers run only on the first
		/// release.
		/// </summary>
		public void Release()
		{
			if (released)
			{
				return;
			}
			released = true;
			OnFinished();
		}

		/// <summary>
		/// Retries until CompareExchange confirms no other thread replaced the handler list between
		/// the read and the swap.
		/// </summary>
		public void AddFinishedHandler(EventHandler handler)
		{
			EventHandler current = finished;
			EventHandler original;
			do
			{
				original = current;
				EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
				current = Interlocked.CompareExchange<EventHandler>(ref this.finished, combined, original);
			}
			while (current != original);
		}

		public void RemoveFinishedHandler(EventHandler handler)
		{
			EventHandler current = finished;
			EventHandler original;
			do
			{
				original = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
				current = Interlocked.CompareExchange<EventHandler>(ref this.finished, remaining, original);
			}
			while (current != original);
		}

		private void OnFinished()
		{
			if (finished != null)
			{
				finished(this, EventArgs.Empty);
			}
		}
	}
}
