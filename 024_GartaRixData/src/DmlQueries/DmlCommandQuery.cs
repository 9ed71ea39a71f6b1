/*
 * Marker base joining CommandQuery with IDmlQuery; it adds no members.
 */
namespace GartaRix.Data.DmlQueries;

public abstract class DmlCommandQuery<T> : CommandQuery<T>, IDmlQuery<T> where T : class, new() { }
