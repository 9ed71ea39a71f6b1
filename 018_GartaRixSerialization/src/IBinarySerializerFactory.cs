namespace GartaRix.Serialization
{
    // <summary>
    // Defines method for creating IBinarySerializer instances.
    // </summary>
    public interface IBinarySerializerFactory
    {
        // <summary>
        // Creates a binary serializer.
        // </summary>
        // <returns>
        // The binary serializer.
        // </returns>
        IBinarySerializer CreateSerializer();

        // <summary>
        // Creates a named binary serializer.
        // </summary>
        // <param name="name">
        // The serializer name.
        // </param>
        // <returns>
        // The named binary serializer.
        // </returns>
        IBinarySerializer CreateSerializer(string name);
    }
}
