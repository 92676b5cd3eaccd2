/*
 * Gathers what is needed to create follow-ups for a project manager. It checks that the manager
 * exists and leads at least one project, and loads the manager's control-project approvals in the
 * required status together with their products and each product's manufacturers. It also loads the
 * default result ids for a fixed set of follow-up types. Approvals are read as one flat row per
 * approval and product, then grouped in memory into one FollowUpScheduleApproval each.
 */
using BririNia.Application.Features.FollowUps;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.FollowUps;

public sealed class FollowUpScheduleQuery : IFollowUpScheduleQuery
{
	/// <summary>
	/// Only approvals with this ApprovalStatusId are loaded.
	/// </summary>
	private const int ValidApprovalStatusId = 1;

	/// <summary>
	/// Follow-up type ids whose default results are collected into the returned dictionary.
	/// </summary>
	private static readonly int[] GeneratedFollowUpTypeIds = [1, 2, 5];

	private readonly CertContext _dbContext;

	public FollowUpScheduleQuery(CertContext dbContext)
	{
		_dbContext = dbContext;
	}

	public async Task<FollowUpCreateAllState> GetCreateAllStateAsync(int projectManagerId, int year, CancellationToken cancellationToken = default)
	{
		// An employee who is not the ProjectManagerId of any project counts as not existing.
		bool projectManagerExists = await _dbContext.Employees
			.AnyAsync(employee => employee.Id == projectManagerId && _dbContext.Projects.Any(project => project.ProjectManagerId == employee.Id), cancellationToken);

		// SelectMany acts as an inner join on products pointing at the approval. An approval with
		// no products yields no rows and drops out, while one with three products yields three
		// rows repeating its approval columns.
		List<CreateAllApprovalProjection> approvalRows = await _dbContext.ProductApprovals
			.AsNoTracking()
			.Where(approval => approval.ControlProject != null && approval.ControlProject.ProjectManagerId == projectManagerId
				&& approval.ApprovalStatusId == ValidApprovalStatusId)
			.SelectMany(approval => _dbContext.Products.Where(product => product.ProductApprovalId == approval.Id), (approval, product) => new CreateAllApprovalProjection
			{
				ApprovalId = approval.Id,
				ProjectId = approval.ControlProjectId,
				IssuedDate = approval.IssuedDate,
				CertificateExpirationDate = approval.CertificateExpirationDate,
				InspectionFrequencyId = approval.InspectionFrequencyId,
				InspectionFrequency = approval.InspectionFrequency.Frequency,
				InspectionInterval = approval.InspectionFrequency.Interval,
				ControlFrequencyId = approval.ControlFrequencyId,
				ControlFrequency = approval.ControlFrequency.Frequency,
				ControlInterval = approval.ControlFrequency.Interval,
				ProductId = product.Id,
				ManufacturerIds = _dbContext.ProductCompanies.Where(link => link.ProductId == product.Id)
					.Select(link => (int?)link.CompanyId)
					.ToList(),
			})
			.ToListAsync(cancellationToken);

		// Grouping by ApprovalId folds the repeated rows back together. The approval fields come
		// from the first row, since every row in a group carries the same values, and each row
		// adds one FollowUpScheduleProduct.
		FollowUpScheduleApproval[] approvals = approvalRows
			.GroupBy(row => row.ApprovalId)
			.Select(group =>
			{
				CreateAllApprovalProjection row = group.First();

				return new FollowUpScheduleApproval(
					row.ApprovalId,
					row.ProjectId,
					row.IssuedDate,
					row.CertificateExpirationDate,
					row.InspectionFrequencyId,
					row.InspectionFrequency,
					row.InspectionInterval,
					row.ControlFrequencyId,
					row.ControlFrequency,
					row.ControlInterval,
					[.. group.Select(row => new FollowUpScheduleProduct(row.ProductId, row.ManufacturerIds))]);
			})
			.ToArray();

		// Types without an empty-named result are absent from the dictionary, and two such results
		// for one type make ToDictionaryAsync throw on the duplicate key.
		Dictionary<int, int?> defaultResultIds = await _dbContext.FollowUpResults
			.AsNoTracking()
			.Where(result => GeneratedFollowUpTypeIds.Contains(result.TypeId) && result.Name == string.Empty)
			.ToDictionaryAsync(result => result.TypeId, result => (int?)result.Id, cancellationToken);

		return new FollowUpCreateAllState(projectManagerExists, approvals, defaultResultIds);
	}

	/// <summary>
	/// Flat row shape for the join query. ManufacturerIds is filled per product by a correlated
	/// subquery and can be empty.
	/// </summary>
	private sealed class CreateAllApprovalProjection
	{
		public int ApprovalId { get; set; }

		public int? ProjectId { get; set; }

		public DateTime? IssuedDate { get; set; }

		public DateTime? CertificateExpirationDate { get; set; }

		public int InspectionFrequencyId { get; set; }

		public int InspectionFrequency { get; set; }

		public int InspectionInterval { get; set; }

		public int ControlFrequencyId { get; set; }

		public int ControlFrequency { get; set; }

		public int ControlInterval { get; set; }

		public int ProductId { get; set; }

		public List<int?> ManufacturerIds { get; set; } = [];
	}
}
