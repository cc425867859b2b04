using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace Buffers;

/// <summary>
/// Just some helper functions to deal with remote objects.
/// </summary>
static class DelegateBridge
{
    /// <summary>
    /// Built once; lets a compiled delegate be traced back to the CallHelper embedded as its first
    /// closure constant.
    /// </summary>
    static readonly Func<object, object?[]?> GetConstantsFromClosureOrDynamicMethod = FindConstantsFieldAccessor();

    /// <summary>
    /// Builds an accessor that returns the 'Constants' field of the runtime's expression closure type,
    /// or null when the given object is not such a closure.
    /// </summary>
    /// <returns>A function to access the 'Constants' field of the class, if it has one.</returns>
    private static Func<object?, object?[]?> FindConstantsFieldAccessor()
    {
        // The closure type is looked up by name from the expression assembly, since it is not
        // reachable by a direct type reference.
        var closureType = typeof(Expression).Assembly.GetType("System.Runtime.CompilerServices.Closure");
        var constructorParamType = typeof(object);

        ParameterExpression constructorHelperParam = Expression.Parameter(constructorParamType, "objParam");
        
        // Type checks
        var isTest = Expression.TypeIs(constructorHelperParam, closureType);
        // The cast and field read only run when the type test passes; any other object yields null
        // instead of throwing.
        var constantsAccess = Expression.Convert(Expression.Field(Expression.Convert(constructorHelperParam, closureType), "Constants"), typeof(object[]));

        // Create the conditional expression
        var condition = Expression.Condition(
                isTest,
                constantsAccess,
            Expression.Constant(null, typeof(object[]))
            );

        var compiledExpr = Expression.Lambda<Func<object?, object[]?>>(condition, constructorHelperParam).Compile();

        return compiledExpr!;
    }

    /// <summary>
    /// Returns the helper only for delegates built by CreateDelegate here, whose target is a
    /// closure whose first constant is a CallHelper; any other delegate gives null.
    /// </summary>
    public static CallHelper? TryGetCallHelper(Delegate del)
    {
        if (del.Target == null)
            return null;

        if (GetConstantsFromClosureOrDynamicMethod(del.Target) is not [ var first , ..] )
            return null;

        if (first is not CallHelper helper)
            return null;

        return helper;
    }

    [Obfuscation(Exclude = true)]
    public class CallHelper
    {
        public CallHelper(RemoteListener listener, int objectId, Type returnType, Type[] parameterTypes)
        {
            Listener = listener;
            ObjectId = objectId;
            ReturnType = returnType;
            ParameterTypes = parameterTypes;
        }

        public RemoteListener Listener { get; }
        public int ObjectId { get; }

        public Type ReturnType { get; }

        public Type[] ParameterTypes { get; }

        public object? MakeCall(object?[] parameters)
        {
            // Delegates carry no method signature, so a fixed signature is sent and the final true
            // marks the call as a delegate invocation.
            return Listener.InvokeRemote(ObjectId, new(-1, 0, 1), parameters, ReturnType, ParameterTypes, true);
        }

        public void MakeVoidCall(object?[] parameters)
        {
            Listener.InvokeRemote(ObjectId, new(-1, 0, 1), parameters, ReturnType, ParameterTypes, true);            
        }

        // cache methods so we don't have to do the string lookup multiple times
        static CallHelper()
        {
            // Both methods are looked up once per process and reused by every compiled forwarding
            // delegate.
            MakeCallMethodInfo = typeof(CallHelper).GetMethod(nameof(MakeCall))!;
            MakeVoidCallMethodInfo = typeof(CallHelper).GetMethod(nameof(MakeVoidCall))!;
        }
        
        internal static MethodInfo MakeCallMethodInfo { get; }
        internal static MethodInfo MakeVoidCallMethodInfo { get; }

        /// <summary>
        /// Memory leak prevention -- if the local side destructs its representation of a remote object (e.g., a direct function call),
        /// then tell the remote side to destruct that object before we do.
        /// </summary>
        ~CallHelper()
        {
            Listener?.SendReferenceDrop(ObjectId);
        }
        
    }

    /// <summary>
    /// Creates a delegate of the given type whose invocations are forwarded to the remote object.
    /// </summary>
    /// <returns>The compiled delegate, or null if it could not be created.</returns>
    public static object? CreateDelegate(Type delegateType, RemoteListener caller, int objectId)
    {
        var invokeMethod = delegateType.GetMethod("Invoke")!;

        var parameters = invokeMethod.GetParameters();

        // Create expression parameters for each argument type
        List<ParameterExpression> parameterExpressions = [];
        foreach (var param in parameters)
            parameterExpressions.Add(Expression.Parameter(param.ParameterType));

        // The helper is a constant inside the expression tree, so it ends up as a closure constant
        // that TryGetCallHelper can find again.
        var D = Expression.Constant(new CallHelper(caller, objectId, invokeMethod.ReturnType, invokeMethod.GetParameters().Select(m => m.ParameterType).ToArray()));
        
        // Create a call to the delegate with the parameters
        var argExpressions = Expression.NewArrayInit(typeof(object), parameterExpressions.Select(p => Expression.Convert(p, typeof(object))));

        UnaryExpression call;
        // A void delegate calls MakeVoidCall and converts to void; otherwise MakeCall's object
        // result is unboxed or cast to the delegate's return type.
        if (invokeMethod.ReturnType == typeof(void))
        {
            call = Expression.Convert(Expression.Call(D, CallHelper.MakeVoidCallMethodInfo, argExpressions), invokeMethod.ReturnType);
        }
        else
        {
            call = Expression.Convert(Expression.Call(D, CallHelper.MakeCallMethodInfo, argExpressions), invokeMethod.ReturnType);
        }

        try
        {
            var casted = Expression.Lambda(delegateType, call, parameterExpressions).Compile();
            return casted;
        }
        catch(Exception ex)
        {
            Console.WriteLine($"Exception compiling lambda for delegate creation. Exception: {ex}");
        }

        return null;
    }
}
