namespace GartaRix.Commands
{
    /// <summary>
    /// A command that yields no result; dispatched to an ICommandHandler&lt;TCommand&gt;.
    /// </summary>
    public interface ICommand
    {
    }

    /// <summary>
    /// A command that yields a result of type TCommandResult; dispatched to an
    /// ICommandHandler&lt;TCommand, TCommandResult&gt;.
    /// </summary>
    public interface ICommand<TCommandResult>
    {
    }

    public interface ICommandResult
    {
    }
}
