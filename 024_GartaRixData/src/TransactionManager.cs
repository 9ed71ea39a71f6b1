namespace GartaRix.Data;

/// <summary>
/// Registered by AddDataAccess; no caller uses a member of it.
/// </summary>
public interface ITransactionManager
{
}

public class TransactionManager : ITransactionManager
{
}
