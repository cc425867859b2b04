using System.Reflection;

using Buffers;

namespace Experimentation;

/// <summary>
/// Invokes methods on a local object for calls that arrive from the remote side.
/// </summary>
class LocalMethodInvoker(Type type, RemoteListener context, Type[] knownRemoteTypes, Action<string> debugLog) : CallHandler
{
    private readonly RemoteListener _context = context;
    private readonly Type _localType = type;
    /// <summary>
    /// Only the first interface is kept; a type with none falls back to object, so the null check
    /// below never fires.
    /// </summary>
    private readonly Type _interface = type.GetInterfaces().FirstOrDefault() ?? typeof(object);
    private readonly Type[] _knownRemoteTypes = knownRemoteTypes;
    private readonly Action<string> _print = debugLog;
    
    public object? CallMethod(object instanceParameter, CallHeader signature, Type[] genericArgs, ReadOnlySpan<byte> messageArgs, out Type returnType)
    {
        if (_interface == null)
            throw new InvalidOperationException("Object does not implement any interfaces?");

        // If this object implements a Delegate, then just call the delegate method.
        // This allows remote delegates to work, which notionally allow passing in-code local anonymous
        // functions directly to remote code.
        MethodInfo? methodInfo = null;
        bool bIsDelegate = false;
        // A delegate has no attribute-registered methods, so its Invoke method is the target and
        // the signature is not used.
        if (typeof(Delegate).IsAssignableFrom(_localType))
        {
            methodInfo = _localType.GetMethod("Invoke");
            bIsDelegate = true;
        }
        else
        {
            methodInfo = _context.GetCallRegistry().FindMethodByAttributes(_localType, signature, genericArgs);
        }

        _print("Calling local " + (methodInfo).Name + " on " + instanceParameter.GetType().Name );

        returnType = methodInfo.ReturnType;
        ParameterInfo[] parameters = methodInfo.GetParameters();

        object?[] p = new object?[parameters.Length];
        int i = 0;
        // Arguments are read in parameter order, each call consuming its bytes; e.g. an int taking
        // 4 bytes shifts the span by 4 before the next read.
        foreach (var parameter in parameters)
        {
            var length = _context.ReadObject(messageArgs, out var parameterValue, parameter.ParameterType);
            p[i] = parameterValue;
            ++i;
            messageArgs = messageArgs.Slice(length);
        }

        // We set the context again and again (instead of just once) because remote callbacks
        // from this very method might modify it.
        if (bIsDelegate)
        {
            // The context stays set only during the delegate's invocation and is restored on
            // dispose, even if Invoke throws.
            using var contextSetter = _context.CreateDisposable(instanceParameter);

            return methodInfo.Invoke(instanceParameter, p);
        }
        else
        {
            return methodInfo.Invoke(instanceParameter, p);
        }
    }
}
