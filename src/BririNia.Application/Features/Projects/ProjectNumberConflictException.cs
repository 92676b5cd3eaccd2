/*
 * Reports a duplicate project number, keeping the underlying failure as its inner exception.
 */
namespace BririNia.Application.Features.Projects;

public class ProjectNumberConflictException : Exception
{
    public ProjectNumberConflictException(Exception innerException)
        : base("A project with this number already exists.", innerException)
    {
    }
}
