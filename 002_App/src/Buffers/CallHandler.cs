using System;

namespace Buffers
{
    /// <summary>
    /// Carries out, on a local object, a method call that arrived from the remote side.
    /// </summary>
    internal interface CallHandler
    {
        /// <summary>
        /// Reads the arguments from messageArgs, calls the method the header names on the
        /// instance and returns its result; returnType is the method's declared return type.
        /// </summary>
        object? CallMethod(object instanceParameter, CallHeader signature, Type[] genericArgs, ReadOnlySpan<byte> messageArgs, out Type returnType);
    }
}
