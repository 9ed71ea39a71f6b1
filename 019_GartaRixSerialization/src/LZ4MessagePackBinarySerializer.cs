/*
 * Supplies a MessagePack serializer whose output is LZ4-compressed in block-array form, reusing
 * every base-class call with compressing options.
 */
using MessagePack;
using MessagePack.Resolvers;

namespace GartaRix.Serialization
{
    public class LZ4MessagePackBinarySerializer : MessagePackBinarySerializer
    {
        /// <summary>
        /// The composite resolver consults the contractless resolver before the standard one.
        /// </summary>
        public LZ4MessagePackBinarySerializer() : base(MessagePackSerializerOptions.Standard.WithCompression(MessagePackCompression.Lz4BlockArray).WithResolver(CompositeResolver.Create(ContractlessStandardResolverAllowPrivate.Instance, StandardResolverAllowPrivate.Instance)))
        { }
    }
}
