/*
 * Single-type-parameter delete-by-id that takes the id as object and hands it to the two-parameter
 * base.
 */
namespace GartaRix.Data.DmlQueries;

[System.Obsolete("Please consider using DeleteByIdQuery<T, TKey>")]
public class DeleteByIdQuery<T> : DeleteByIdQuery<T, object> where T : class, new()
{
    public DeleteByIdQuery(object idValue) : base(idValue) { }
}
