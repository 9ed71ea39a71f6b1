namespace GartaRix.Data;

/// <summary>
/// A query carried to the database as one command; CommandQuery implements it, no caller uses a
/// member of it.
/// </summary>
public interface ICommandQuery
{
}
