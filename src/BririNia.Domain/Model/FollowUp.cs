/*
 * Records one follow-up of a product: type, optional result, officer and manufacturer, planned,
 * done and report dates, and a Done flag. Done and DoneDate are separate fields, so one can be set
 * without the other.
 */
namespace BririNia.Domain.Model;

public class FollowUp
{
    public int Id { get; set; }

    public int ProductId { get; set; }
    public Product Product { get; set; }

    public int TypeId { get; set; }
    public FollowUpType Type { get; set; }

    public int? ResultId { get; set; }
    public FollowUpResult? Result { get; set; }

    public int? OfficerId { get; set; }
    public Employee? Officer { get; set; }

    public int? ManufacturerId { get; set; }
    public Company? Manufacturer { get; set; }

    public DateTime? PlannedDate { get; set; }
    public DateTime? DoneDate { get; set; }
    public DateTime? ReportDate { get; set; }

    public bool Done { get; set; }
}
