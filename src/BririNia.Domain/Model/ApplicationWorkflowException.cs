/*
 * Signals a workflow rule failure; ValidateHandoff throws it with its refresh and acknowledgement
 * messages.
 */
namespace BririNia.Domain.Model;

public class ApplicationWorkflowException : Exception
{
    public ApplicationWorkflowException(string message)
        : base(message)
    {
    }
}
