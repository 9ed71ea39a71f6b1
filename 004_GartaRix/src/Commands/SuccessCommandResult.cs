/*
 * Represents a successful command result that can optionally carry a message.
 */
namespace GartaRix.Commands
{
    public class SuccessCommandResult : ICommandResult
    {
        public SuccessCommandResult()
        {
        }

        public SuccessCommandResult(string message)
        {
            Message = message;
        }

        public string Message { get; }
        /// <summary>
        /// Shared result built with the parameterless constructor, so its Message is null.
        /// </summary>
        public static readonly SuccessCommandResult Instance = new SuccessCommandResult();
    }
}
