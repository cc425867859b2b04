/*
 * Reinterprets a struct as consecutive TElement values, exposed as a read-only span or as one
 * element reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Buffers;

internal sealed class SpanHelpers
{
    internal static ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length)
    {
        return MemoryMarshal.CreateReadOnlySpan(
            reference: ref Unsafe.As<TBuffer, TElement>(source: ref Unsafe.AsRef(in buffer)),
            length: length);
    }

    internal static ref TElement ElementRef<TBuffer, TElement>(
        ref TBuffer buffer,
        int index)
    {
        // Index counts TElement elements, not bytes: index 2 with int elements lands 8 bytes past
        // the buffer start.
        return ref Unsafe.Add(
            source: ref Unsafe.As<TBuffer, TElement>(source: ref buffer),
            elementOffset: index);
    }
}
