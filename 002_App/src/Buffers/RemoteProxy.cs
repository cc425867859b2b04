/*
 * Stands in for a remote object behind a runtime-generated interface implementation. Every
 * interface call lands in Invoke, which looks up the method's remote signature through the
 * listener's call registry and forwards the call under the stored object id. The listener and
 * object id must be set after creation and before any call. When the proxy is finalized, it asks
 * the listener to drop the remote reference.
 */
using System.Reflection;

namespace Buffers;

/// <summary>
/// An implementation of DispatchProxy that forwards method calls to the remote environment.
/// </summary>
class RemoteProxy : DispatchProxy
{
    private int _id;

    private RemoteListener? _remoteContext;
    private Type[] _knownRemoteTypes = [];
    private Action<string> _print = x => Console.WriteLine(x);

    public RemoteListener? Listener
    {
        get => _remoteContext;
        set => _remoteContext = value;
    }

    ~RemoteProxy()
    {
        _remoteContext?.SendReferenceDrop(GetObjectId());
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        // A listener and a target method are both required, and if either is missing the call
        // throws before anything is sent.
        if (_remoteContext is null || targetMethod == null)
            throw new InvalidOperationException("Not listener assigned");

        // The interface types set through SetInterfaceTypes are passed along so the registry can
        // resolve the signature.
        var signature = _remoteContext.GetCallRegistry().GetRemoteMethodSignature(targetMethod, _knownRemoteTypes);

        _print($"Calling remote method '{targetMethod.Name}' with return type '{targetMethod.ReturnType}'...");

        // The final false separates these calls from delegate calls made through DelegateBridge,
        // which pass true.
        return _remoteContext.InvokeRemote(GetObjectId(), signature, args, targetMethod.ReturnType, targetMethod.GetParameters().Select(m => m.ParameterType).ToArray(), false);
    }

    public int GetObjectId()
    {
        return _id;
    }

    public void SetObjectId(int value)
    {
        _id = value;
    }

    public Type[] GetInterfaceTypes()
    {
        return _knownRemoteTypes;
    }

    public void SetInterfaceTypes(Type[] value)
    {
        _knownRemoteTypes = value;
    }

    public Action<string> GetLogger()
    {
        return _print;
    }

    public void SetLogger(Action<string> value)
    {
        _print = value;
    }

    public static T CreateProxy<T>()
    {
        return DispatchProxy.Create<T, RemoteProxy>();
    }

    public static object CreateProxyForType(Type interfaceType)
    {
        // DispatchProxy.Create(Type, Type) is newer than .NET Framework; the generic
        // Create<T, TProxy>() is called for the interface type instead.
        return typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), Type.EmptyTypes)
            .MakeGenericMethod(interfaceType, typeof(RemoteProxy))
            .Invoke(null, null);
    }
}
