namespace GartaRix.Serialization
{
    // <summary>
    // Defines method for creating IJsonSerializer instances.
    // </summary>
    public interface IJsonSerializerFactory
    {
        // <summary>
        // Creates a json serializer.
        // </summary>
        // <returns>
        // The json serializer.
        // </returns>
        IJsonSerializer CreateSerializer();

        // <summary>
        // Creates a json serializer using a specific name.
        // </summary>
        // <param name="name">
        // The json serializer name.
        // </param>
        // <returns>
        // The json serializer.
        // </returns>
        IJsonSerializer CreateSerializer(string name);
    }
}
