/*
 * Workflow task states, from Active to Completed, numbered from zero in declared order.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationWorkflowTaskState
{
    Active,
    Open,
    Ready,
    InProgress,
    Snoozed,
    Completed
}
