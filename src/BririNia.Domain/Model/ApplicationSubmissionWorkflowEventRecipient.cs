/*
 * Joins one submission workflow event to one employee who receives it.
 */
namespace BririNia.Domain.Model;

public class ApplicationSubmissionWorkflowEventRecipient
{
    public int WorkflowEventId { get; set; }
    public ApplicationSubmissionWorkflowEvent WorkflowEvent { get; set; }

    public int EmployeeId { get; set; }
    public Employee Employee { get; set; }
}
