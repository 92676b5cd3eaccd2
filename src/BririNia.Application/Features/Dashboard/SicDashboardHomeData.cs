/*
 * Sic home dashboard: counts of expiring product approvals, pending renewals and contracts, open
 * follow-ups and pending applications, plus two priority lists.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed record SicDashboardHomeData(
    int ExpiringProductApprovals,
    int RenewalPendingApprovals,
    int ContractPendingApprovals,
    int OpenFollowUps,
    int PendingApplications,
    List<DashboardPriorityApprovalRow> PriorityProductApprovals,
    List<DashboardPriorityApplicationRow> PriorityApplications);
