/*
 * Turns a byte sequence or other sequence into an array; a single segment goes through the memory
 * helper, which can hand back the underlying array itself, while several segments are always
 * copied.
 */
using System.Buffers;
using System.Runtime.CompilerServices;

namespace GartaRix.Extensions
{
    public static class ReadOnlySequenceExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T[] ToArrayFast<T>(this ReadOnlySequence<T> sequence)
        {
            return sequence.IsSingleSegment
                ? sequence.First.ToArrayFast()
                : sequence.ToArray();
        }
    }
}
