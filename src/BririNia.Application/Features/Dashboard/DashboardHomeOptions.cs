namespace BririNia.Application.Features.Dashboard;

// The windows and list sizes of the home dashboards; the host binds or configures them.
public sealed class DashboardHomeOptions
{
    // Valid approvals whose valid-to date falls within this many days from today are expiring soon.
    public int ExpiringSoonWindowDays { get; set; } = 90;

    // An open checklist of an approval expired or expiring within this many days ranks high in the revision list.
    public int HighSeverityWindowDays { get; set; } = 30;

    // Revision rows whose approval is due within this many months stand on the project leader's home dashboard.
    public int RevisionFollowUpWindowMonths { get; set; } = 6;

    // The longest priority lists of the SIC dashboard.
    public int PriorityListMaxItems { get; set; } = 10;
}
