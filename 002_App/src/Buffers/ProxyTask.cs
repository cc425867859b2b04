/*
 * Task subclass that stands for a task held remotely under an integer handle; its own body only
 * returns default(T0), and finalization sends a reference drop for the handle.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Buffers;

internal class ProxyTask<T0> : Task<T0>
{
	private const int WaitingForActivationFlag = 33554432;

	private const int PromiseTaskFlag = 1024;

	public ProxyTask(RemoteListener invoker, int handle)
		: base((Func<T0>)delegate
		{
			T0 result = default(T0);
			return result;
		})
	{
		Invoker = invoker;
		Handle = handle;
		// Overwrites the task's private state field with the sum of the two flag constants above
		// (33554432 + 1024); if reflection finds no such field, nothing is set.
		GetType().GetField("m_stateFlags", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(this, 33555456);
	}

	~ProxyTask()
	{
		RemoteListener invoker = Invoker;
		if (invoker != null)
		{
			invoker.SendReferenceDrop(Handle);
		}
	}

	public int Handle { get; }

	public RemoteListener Invoker { get; }
}
