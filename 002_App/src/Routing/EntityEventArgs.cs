/*
 * Event arguments that carry an EntityKind and a QueueItemLink source, both fixed at construction
 * and read back through accessor methods.
 */
#nullable disable
using System;
using ModelElements;

namespace Routing
{
	internal class EntityEventArgs : EventArgs
	{
		private readonly EntityKind kind;

		private readonly QueueItemLink source;

		public EntityEventArgs(EntityKind kind, QueueItemLink source)
		{
			this.kind = kind;
			this.source = source;
		}

		public EntityKind Kind()
		{
			return kind;
		}

		public QueueItemLink Source()
		{
			return source;
		}
	}
}
