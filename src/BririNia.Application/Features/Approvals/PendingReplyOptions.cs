namespace BririNia.Application.Features.Approvals;

// How long a sent renewal or contract may wait for its reply before it counts as pending (the pending reports wait 14 days).
public sealed class PendingReplyOptions
{
    public int RenewalReplyDays { get; set; } = 14;
    public int ContractReplyDays { get; set; } = 14;

    public DateTime RenewalCutoff(DateTime now) => now.AddDays(-RenewalReplyDays);

    public DateTime ContractCutoff(DateTime now) => now.AddDays(-ContractReplyDays);
}
