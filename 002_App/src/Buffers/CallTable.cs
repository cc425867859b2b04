using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Buffers
{
    /// <summary>
    /// Maps methods to the call headers that name them in messages and back. A method is named by
    /// the metadata token of its declaring interface method (both sides load the same contract
    /// assemblies), with its parameter count as the argument size; the methods every object has
    /// travel with argument size -1, as ObjectProxy sends them.
    /// </summary>
    internal class CallTable
    {
        private const int ObjectMethodArgSize = -1;

        private readonly ConcurrentDictionary<MethodInfo, CallHeader> signatures = new ConcurrentDictionary<MethodInfo, CallHeader>();

        private readonly ConcurrentDictionary<(Type, int, int), MethodInfo> methods = new ConcurrentDictionary<(Type, int, int), MethodInfo>();

        /// <summary>
        /// The header for a call of the given interface method. The known remote types are the
        /// interfaces the proxy stands for; a method inherited from one of them is named by the
        /// interface that declares it.
        /// </summary>
        public CallHeader GetRemoteMethodSignature(MethodInfo method, Type[] knownRemoteTypes)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));
            return signatures.GetOrAdd(method, m => CreateSignature(m, knownRemoteTypes));
        }

        private static CallHeader CreateSignature(MethodInfo method, Type[] knownRemoteTypes)
        {
            MethodInfo declared = method.IsGenericMethod ? method.GetGenericMethodDefinition() : method;
            if (declared.DeclaringType == typeof(object))
            {
                return new CallHeader(ObjectMethodArgSize, 0, declared.MetadataToken);
            }
            if (declared.DeclaringType != null && !declared.DeclaringType.IsInterface && knownRemoteTypes != null)
            {
                // A class method that implements one of the remote interfaces is named by the
                // interface method.
                foreach (Type remoteType in knownRemoteTypes.Where(t => t.IsInterface && t.IsAssignableFrom(declared.DeclaringType)))
                {
                    InterfaceMapping map = declared.DeclaringType.GetInterfaceMap(remoteType);
                    int index = Array.IndexOf(map.TargetMethods, declared);
                    if (index >= 0)
                    {
                        declared = map.InterfaceMethods[index];
                        break;
                    }
                }
            }
            int outputSize = declared.ReturnType == typeof(void) ? 0 : 1;
            return new CallHeader(declared.GetParameters().Length, outputSize, declared.MetadataToken);
        }

        /// <summary>
        /// The method of the local type that a header names: one of the object methods, or the
        /// implementation of the interface method with the header's token. Generic methods are
        /// closed over genericArgs when their count fits.
        /// </summary>
        public MethodInfo FindMethodByAttributes(Type localType, CallHeader signature, Type[] genericArgs)
        {
            if (localType == null)
                throw new ArgumentNullException(nameof(localType));
            MethodInfo method = methods.GetOrAdd((localType, signature.ArgSize, signature.MethodNameId), key => Resolve(key.Item1, key.Item2, key.Item3));
            if (method == null)
            {
                throw new MissingMethodException(localType.FullName, "#" + signature.MethodNameId);
            }
            if (method.IsGenericMethodDefinition && genericArgs != null && genericArgs.Length == method.GetGenericArguments().Length)
            {
                method = method.MakeGenericMethod(genericArgs);
            }
            return method;
        }

        private static MethodInfo Resolve(Type localType, int argSize, int methodNameId)
        {
            if (argSize == ObjectMethodArgSize)
            {
                return typeof(object).GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.MetadataToken == methodNameId);
            }
            foreach (Type contract in localType.GetInterfaces())
            {
                MethodInfo interfaceMethod = contract.GetMethods().FirstOrDefault(m => m.MetadataToken == methodNameId && m.GetParameters().Length == argSize);
                if (interfaceMethod == null)
                    continue;
                if (localType.IsInterface)
                    return interfaceMethod;
                InterfaceMapping map = localType.GetInterfaceMap(contract);
                int index = Array.IndexOf(map.InterfaceMethods, interfaceMethod);
                return index >= 0 ? map.TargetMethods[index] : interfaceMethod;
            }
            return localType.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.MetadataToken == methodNameId && m.GetParameters().Length == argSize);
        }
    }
}
