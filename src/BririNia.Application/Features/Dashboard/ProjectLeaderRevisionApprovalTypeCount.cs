/*
 * How many revision list rows carry one approval type code.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed record ProjectLeaderRevisionApprovalTypeCount(string ApprovalTypeCode, int Count);
