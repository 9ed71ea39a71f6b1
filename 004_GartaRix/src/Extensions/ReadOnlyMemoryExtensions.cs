using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GartaRix.Extensions
{
    public static class ReadOnlyMemoryExtensions
    {
        /// <summary>
        /// Avoids a copy when the memory is backed by an array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T[] ToArrayFast<T>(this ReadOnlyMemory<T> readOnlyMemory)
        {
            // The array itself is returned only when the memory covers all of it; a slice is copied.
            return MemoryMarshal.TryGetArray(readOnlyMemory, out var segment) && segment.Count == segment.Array.Length ? segment.Array : readOnlyMemory.Span.ToArray();
        }
    }
}
