/*
 * Kinds of internal workflow event; Handoff, with value zero, is the only one.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationInternalWorkflowEventType
{
    Handoff
}
