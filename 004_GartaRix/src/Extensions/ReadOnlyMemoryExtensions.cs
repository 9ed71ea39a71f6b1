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
            // The segment's whole array is returned, so for memory that is a slice of a larger
            // array the result holds elements outside the slice.
            return MemoryMarshal.TryGetArray(readOnlyMemory, out var segment) ? segment.Array : readOnlyMemory.Span.ToArray();
        }
    }
}
