/*
 * Creates, updates and deletes approval-coverage links through the shared CertContext, saving at
 * once and then logging an Information event with the link's ids. Create and update return a DTO
 * re-read from the database by id, so it carries the joined numbers and names of both linked
 * records. The creation time comes from an injectable TimeProvider, and delete and update report
 * an unknown id through their return value instead of an exception.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed partial class ApprovalCoverageRepository : IApprovalCoverageRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<ApprovalCoverageRepository> _logger;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// With no TimeProvider given, the system clock is used; passing one lets the caller control
    /// the creation timestamp.
    /// </summary>
    public ApprovalCoverageRepository(CertContext dbContext, ILogger<ApprovalCoverageRepository> logger, TimeProvider? timeProvider = null)
    {
        _dbContext = dbContext;
        _logger = logger;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<ApprovalCoverageDto> CreateAsync(ApprovalCoverageCreateDto dto, string? createdBy, CancellationToken cancellationToken)
    {
        // The time is taken once in UTC and passed into the factory, so the stored CreatedDate
        // does not depend on the server's local zone.
        var createdDate = _timeProvider.GetUtcNow().UtcDateTime;
        var coverage = ApprovalCoverage.Create(
            dto.CoveringApprovalId,
            dto.CoveredCertificateId,
            dto.Comment,
            dto.IsActive,
            createdBy,
            createdDate);
        _dbContext.ApprovalCoverages.Add(coverage);
        // The save must finish before the log call and the reload, because both read coverage.Id
        // as stored by this save.
        await _dbContext.SaveChangesAsync(cancellationToken);

        LogCreatedApprovalCoverage(_logger, coverage.Id, coverage.CoveringApprovalId, coverage.CoveredCertificateId, coverage.IsActive);

        // The reload is a separate projection query, because the newly added entity's
        // CoveringApproval and CoveredCertificate navigations are not loaded.
        return await ReloadAsync(coverage.Id, cancellationToken);
    }

    public async Task<ApprovalCoverageDto?> UpdateAsync(ApprovalCoverageUpdateDto dto, CancellationToken cancellationToken)
    {
        // FindAsync checks entities already tracked by the context before querying by primary key;
        // an unknown id returns null to the caller.
        var coverage = await _dbContext.ApprovalCoverages.FindAsync([dto.Id], cancellationToken);
        if (coverage is null)
        {
            return null;
        }

        // Only the comment and active flag are passed to UpdateDetails; the linked ids are not.
        coverage.UpdateDetails(dto.Comment, dto.IsActive);
        // The entity is tracked from FindAsync, so its changes are detected and written without an
        // explicit Update call.
        await _dbContext.SaveChangesAsync(cancellationToken);

        LogUpdatedApprovalCoverage(_logger, coverage.Id, coverage.CoveringApprovalId, coverage.CoveredCertificateId, coverage.IsActive);

        return await ReloadAsync(coverage.Id, cancellationToken);
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken cancellationToken)
    {
        var coverage = await _dbContext.ApprovalCoverages.FindAsync([id], cancellationToken);
        if (coverage is null)
        {
            return false;
        }

        _dbContext.ApprovalCoverages.Remove(coverage);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // The ids are read from the in-memory entity, which still holds its values after removal.
        LogDeletedApprovalCoverage(_logger, coverage.Id, coverage.CoveringApprovalId, coverage.CoveredCertificateId);

        return true;
    }

    /// <summary>
    /// FirstAsync throws if the row no longer exists, for example when it is deleted between the
    /// save and this read. The projection matches the one in ApprovalCoverageQuery.
    /// </summary>
    private Task<ApprovalCoverageDto> ReloadAsync(int id, CancellationToken cancellationToken)
    {
        return _dbContext.ApprovalCoverages
            .Where(c => c.Id == id)
            .Select(c => new ApprovalCoverageDto
            {
                Id = c.Id,
                CoveringApprovalId = c.CoveringApprovalId,
                CoveringApprovalNumber = c.CoveringApproval.Number,
                CoveringApprovalName = c.CoveringApproval.Name,
                CoveredCertificateId = c.CoveredCertificateId,
                CoveredCertificateNumber = c.CoveredCertificate.Number,
                CoveredCertificateName = c.CoveredCertificate.Name,
                CreatedDate = c.CreatedDate,
                CreatedBy = c.CreatedBy,
                Comment = c.Comment,
                IsActive = c.IsActive
            })
            .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// The LoggerMessage source generator implements these partial methods; event ids 2041, 2042
    /// and 2043 separate create, update and delete in the logs.
    /// </summary>
    [LoggerMessage(EventId = 2041, Level = LogLevel.Information, Message = "Created approval coverage {CoverageId}. CoveringApprovalId={CoveringApprovalId}, CoveredCertificateId={CoveredCertificateId}, IsActive={IsActive}")]
    private static partial void LogCreatedApprovalCoverage(ILogger logger, int coverageId, int coveringApprovalId, int coveredCertificateId, bool isActive);

    [LoggerMessage(EventId = 2042, Level = LogLevel.Information, Message = "Updated approval coverage {CoverageId}. CoveringApprovalId={CoveringApprovalId}, CoveredCertificateId={CoveredCertificateId}, IsActive={IsActive}")]
    private static partial void LogUpdatedApprovalCoverage(ILogger logger, int coverageId, int coveringApprovalId, int coveredCertificateId, bool isActive);

    [LoggerMessage(EventId = 2043, Level = LogLevel.Information, Message = "Deleted approval coverage {CoverageId}. CoveringApprovalId={CoveringApprovalId}, CoveredCertificateId={CoveredCertificateId}")]
    private static partial void LogDeletedApprovalCoverage(ILogger logger, int coverageId, int coveringApprovalId, int coveredCertificateId);
}
