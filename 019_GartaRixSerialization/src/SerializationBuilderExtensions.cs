/*
 * Registers one MessagePack binary serializer on a SerializationBuilder, picking the
 * LZ4-compressed variant when useCompressed is true, and returns the builder for chaining.
 */
namespace GartaRix.Serialization
{
    public static class SerializationBuilderExtensions
    {
        public static SerializationBuilder AddMessagePack(this SerializationBuilder builder, bool useCompressed = false)
        {
            if (useCompressed)
            {
                builder.AddBinarySerializer<LZ4MessagePackBinarySerializer>();
            }
            else
                builder.AddBinarySerializer<MessagePackBinarySerializer>();

            return builder;
        }
    }
}
