/*
 * Exception carrying a message, with an optional inner exception kept by the second constructor.
 */
namespace BririNia.Domain.Model;

public class DuplicateApprovalNumberException : Exception
{
    public DuplicateApprovalNumberException(string message)
        : base(message)
    {
    }

    public DuplicateApprovalNumberException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
