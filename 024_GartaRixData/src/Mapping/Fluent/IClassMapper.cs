namespace GartaRix.Data.Mapping.Fluent;

/// <summary>
/// A fluent mapper class: names the type it maps and builds its map.
/// </summary>
public interface IClassMapper
{
    Type MappedType { get; }
    ClassMap Build();
}
