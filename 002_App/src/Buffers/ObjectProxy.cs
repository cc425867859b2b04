/*
 * Stands in for an object held on the other side of a RemoteListener, identified by an integer
 * handle. Equals, GetHashCode and ToString are not computed locally. Each is sent through
 * InvokeRemote with a call header naming the matching System.Object method, and the reply is cast
 * to the expected type. When the proxy is finalized, it tells the listener to drop the handle.
 */
using System;
using System.Linq;

namespace Buffers;

internal class ObjectProxy
{
	/// <summary>
	/// Each header pairs the fixed values -1 and 0 with the metadata token of the public instance
	/// System.Object method of that name, looked up once when the type is initialised.
	/// </summary>
	private static readonly CallHeader EqualsHeader = new CallHeader(-1, 0, typeof(object).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).First((System.Reflection.MethodInfo x) => x.Name == "Equals").MetadataToken);

	private static readonly CallHeader GetHashCodeHeader = new CallHeader(-1, 0, typeof(object).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).First((System.Reflection.MethodInfo x) => x.Name == "GetHashCode").MetadataToken);

	private static readonly CallHeader ToStringHeader = new CallHeader(-1, 0, typeof(object).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).First((System.Reflection.MethodInfo x) => x.Name == "ToString").MetadataToken);

	public ObjectProxy(int handle, RemoteListener invoker)
	{
		Handle = handle;
		Invoker = invoker;
	}

	~ObjectProxy()
	{
		RemoteListener invoker = Invoker;
		if (invoker != null)
		{
			invoker.SendReferenceDrop(Handle);
		}
	}

	public int Handle { get; }

	public RemoteListener Invoker { get; }

	public override bool Equals(object? obj)
	{
		return (bool)Invoker.InvokeRemote(Handle, EqualsHeader, new object[1] { obj }, typeof(bool), new Type[1] { typeof(object) }, false);
	}

	public override int GetHashCode()
	{
		return (int)Invoker.InvokeRemote(Handle, GetHashCodeHeader, null, typeof(int), Array.Empty<Type>(), false);
	}

	public override string ToString()
	{
		return (string)Invoker.InvokeRemote(Handle, ToStringHeader, null, typeof(string), Array.Empty<Type>(), false);
	}
}
