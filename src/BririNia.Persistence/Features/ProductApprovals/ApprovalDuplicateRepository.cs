/*
 * Stores and maintains links that mark one certificate as a duplicate of a main certificate,
 * through the EF Core context. Create, update and delete each save straight away and then log the
 * link's id and both certificate ids. Create and update then query the saved row again, so the
 * returned DTO carries both certificates' numbers and names. Reassignment moves every link from
 * one main certificate to another but never calls SaveChangesAsync, so its removals and additions
 * are stored only when the caller saves the same context.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed partial class ApprovalDuplicateRepository : IApprovalDuplicateRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<ApprovalDuplicateRepository> _logger;
    /// <summary>
    /// Supplies CreatedDate for new links; the constructor falls back to TimeProvider.System when
    /// no provider is passed.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    public ApprovalDuplicateRepository(
        CertContext dbContext,
        ILogger<ApprovalDuplicateRepository> logger,
        TimeProvider? timeProvider = null)
    {
        _dbContext = dbContext;
        _logger = logger;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<ApprovalDuplicateDto> CreateAsync(
        ApprovalDuplicateCreateDto dto,
        string? createdBy,
        CancellationToken cancellationToken)
    {
        // The id is assigned by the database during SaveChangesAsync, so duplicate.Id is only
        // usable for logging and reloading after the save.
        var duplicate = ApprovalDuplicate.Create(
            dto.MainCertificateId,
            dto.DuplicateCertificateId,
            dto.Comment,
            createdBy,
            _timeProvider.GetUtcNow().UtcDateTime);

        _dbContext.ApprovalDuplicates.Add(duplicate);
        await _dbContext.SaveChangesAsync(cancellationToken);

        LogCreatedApprovalDuplicate(
            _logger,
            duplicate.Id,
            duplicate.MainCertificateId,
            duplicate.DuplicateCertificateId);

        // Reloads through a projection because the new entity's MainCertificate and
        // DuplicateCertificate navigations are not loaded; FirstAsync throws if the row is no
        // longer found.
        return await ReloadAsync(duplicate.Id, cancellationToken);
    }

    public async Task<ApprovalDuplicateDto?> UpdateAsync(
        ApprovalDuplicateUpdateDto dto,
        CancellationToken cancellationToken)
    {
        // FindAsync returns an already tracked entity without a query and otherwise looks the key
        // up in the database.
        var duplicate = await _dbContext.ApprovalDuplicates
            .FindAsync([dto.Id], cancellationToken);

        if (duplicate is null)
        {
            return null;
        }

        // Only the comment changes; the certificate pair, author and creation date stay as
        // created.
        duplicate.UpdateComment(dto.Comment);

        await _dbContext.SaveChangesAsync(cancellationToken);

        LogUpdatedApprovalDuplicate(
            _logger,
            duplicate.Id,
            duplicate.MainCertificateId,
            duplicate.DuplicateCertificateId);

        return await ReloadAsync(duplicate.Id, cancellationToken);
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken cancellationToken)
    {
        var duplicate = await _dbContext.ApprovalDuplicates
            .FindAsync([id], cancellationToken);

        if (duplicate is null)
        {
            return false;
        }

        _dbContext.ApprovalDuplicates.Remove(duplicate);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // The removed entity is still in memory, so its ids can be logged after the delete is
        // saved.
        LogDeletedApprovalDuplicate(
            _logger,
            duplicate.Id,
            duplicate.MainCertificateId,
            duplicate.DuplicateCertificateId);

        return true;
    }

    public async Task ReassignAsync(
        ApprovalDuplicateReassignDto dto,
        string? createdBy,
        CancellationToken cancellationToken)
    {
        // Loads and tracks every link whose main certificate is the one being replaced.
        var existingDuplicates = await _dbContext.ApprovalDuplicates
            .Where(duplicate => duplicate.MainCertificateId == dto.CurrentMainCertificateId)
            .ToListAsync(cancellationToken);

        // One timestamp is shared by every row created in this reassignment.
        var createdDate = _timeProvider.GetUtcNow().UtcDateTime;

        // Old rows are removed and new ones created rather than edited, so each moved link gets
        // the new author and creation date and a new id.
        _dbContext.ApprovalDuplicates.RemoveRange(existingDuplicates);

        // The old main certificate becomes a duplicate of the new main.
        _dbContext.ApprovalDuplicates.Add(ApprovalDuplicate.Create(
            dto.NewMainCertificateId,
            dto.CurrentMainCertificateId,
            dto.Comment,
            createdBy,
            createdDate));

        // Skips the old link to the new main, which would otherwise link the new main to itself.
        // Example: main A with duplicates B and C, reassigned to B, ends as B to A and B to C, and
        // the A to B link is dropped.
        _dbContext.ApprovalDuplicates.AddRange(existingDuplicates
            .Where(duplicate => duplicate.DuplicateCertificateId != dto.NewMainCertificateId)
            .Select(duplicate => ApprovalDuplicate.Create(
                dto.NewMainCertificateId,
                duplicate.DuplicateCertificateId,
                duplicate.Comment,
                createdBy,
                createdDate)));
    }

    /// <summary>
    /// Navigation properties in the projection become joins, so one query fills both certificates'
    /// number and name.
    /// </summary>
    private Task<ApprovalDuplicateDto> ReloadAsync(int id, CancellationToken cancellationToken)
        => _dbContext.ApprovalDuplicates
            .Where(d => d.Id == id)
            .Select(d => new ApprovalDuplicateDto
            {
                Id = d.Id,
                MainCertificateId = d.MainCertificateId,
                MainCertificateNumber = d.MainCertificate.Number,
                MainCertificateName = d.MainCertificate.Name,
                DuplicateCertificateId = d.DuplicateCertificateId,
                DuplicateCertificateNumber = d.DuplicateCertificate.Number,
                DuplicateCertificateName = d.DuplicateCertificate.Name,
                CreatedDate = d.CreatedDate,
                CreatedBy = d.CreatedBy,
                Comment = d.Comment
            })
            .FirstAsync(cancellationToken);

    /// <summary>
    /// The LoggerMessage attributes have their logging bodies generated; event ids 2044, 2045 and
    /// 2046 tell create, update and delete apart.
    /// </summary>
    [LoggerMessage(
        EventId = 2044,
        Level = LogLevel.Information,
        Message = "Created approval duplicate {DuplicateId}. MainCertificateId={MainCertificateId}, DuplicateCertificateId={DuplicateCertificateId}")]
    private static partial void LogCreatedApprovalDuplicate(
        ILogger logger,
        int duplicateId,
        int mainCertificateId,
        int duplicateCertificateId);

    [LoggerMessage(
        EventId = 2045,
        Level = LogLevel.Information,
        Message = "Updated approval duplicate {DuplicateId}. MainCertificateId={MainCertificateId}, DuplicateCertificateId={DuplicateCertificateId}")]
    private static partial void LogUpdatedApprovalDuplicate(
        ILogger logger,
        int duplicateId,
        int mainCertificateId,
        int duplicateCertificateId);

    [LoggerMessage(
        EventId = 2046,
        Level = LogLevel.Information,
        Message = "Deleted approval duplicate {DuplicateId}. MainCertificateId={MainCertificateId}, DuplicateCertificateId={DuplicateCertificateId}")]
    private static partial void LogDeletedApprovalDuplicate(
        ILogger logger,
        int duplicateId,
        int mainCertificateId,
        int duplicateCertificateId);
}
