/*
 * Reads, creates, updates and deletes approval disciplines and their approval standards through an
 * EF Core context, and counts the rows that refer to them. Lookups by key use FindAsync on the
 * tracked sets. Creates and updates copy fields from a DTO onto an entity with Apply, save, log
 * with a fixed event id and then return a DTO. A discipline's DTO is rebuilt from fresh untracked
 * queries of the discipline, its standards and its scopes. A standard's DTO is projected straight
 * from the saved entity in memory.
 */
using BririNia.Application.Features.ApprovalDisciplines;
using BririNia.Application.Features.Lookup;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BririNia.Persistence.Features.ApprovalDisciplines
{
    public sealed partial class ApprovalDisciplineRepository : IApprovalDisciplineRepository
    {
        /// <summary>
        /// All methods share this context, so entities returned by the Get methods stay tracked by
        /// it. A later Update or Delete call on those same instances is then saved through it.
        /// </summary>
        private readonly CertContext _dbContext;
        private readonly ILogger<ApprovalDisciplineRepository> _logger;

        public ApprovalDisciplineRepository(
            CertContext dbContext,
            ILogger<ApprovalDisciplineRepository> logger)
        {
            _dbContext = dbContext;
            _logger = logger;
        }

        /// <summary>
        /// FindAsync checks entities already tracked by the context first and queries the database
        /// only on a miss. It returns null when no row has the key, and a found entity is tracked,
        /// ready for update or delete.
        /// </summary>
        public async Task<ApprovalDiscipline?> GetApprovalDisciplineAsync(
            int approvalDisciplineId,
            CancellationToken cancellationToken) =>
            await _dbContext.ApprovalDisciplines
                .FindAsync(new object[] { approvalDisciplineId }, cancellationToken);

        public async Task<ApprovalStandard?> GetApprovalStandardAsync(
            int approvalStandardId,
            CancellationToken cancellationToken) =>
            await _dbContext.ApprovalStandards
                .FindAsync(new object[] { approvalStandardId }, cancellationToken);

        /// <summary>
        /// Runs two count queries one after the other, and AssociatedApprovalsCount is not set
        /// here. For example, discipline 3 with 2 standards and 5 scopes yields
        /// AssociatedStandardsCount 2 and AssociatedScopesCount 5.
        /// </summary>
        public async Task<ApprovalDisciplineAssociations> GetApprovalDisciplineAssociationsAsync(
            int approvalDisciplineId,
            CancellationToken cancellationToken) =>
            new ApprovalDisciplineAssociations
            {
                AssociatedStandardsCount = await _dbContext.ApprovalStandards
                    .Where(approvalStandard => approvalStandard.ApprovalDisciplineId == approvalDisciplineId)
                    .CountAsync(cancellationToken),
                AssociatedScopesCount = await _dbContext.Scopes
                    .Where(scope => scope.ApprovalDisciplineId == approvalDisciplineId)
                    .CountAsync(cancellationToken)
            };

        /// <summary>
        /// Reuses the discipline associations type, and AssociatedStandardsCount is not set here.
        /// Scopes are matched by discipline, so the count covers every scope of the discipline that
        /// owns this standard. For example, standard 7 in discipline 3, which has 5 scopes, gives
        /// 5. An unknown standard id makes the Any test false for every scope and gives 0.
        /// </summary>
        public async Task<ApprovalDisciplineAssociations> GetApprovalStandardAssociationsAsync(
            int approvalStandardId,
            CancellationToken cancellationToken) =>
            new ApprovalDisciplineAssociations
            {
                AssociatedApprovalsCount = await _dbContext.PersonApprovals
                    .Where(personApproval => personApproval.StandardId == approvalStandardId)
                    .CountAsync(cancellationToken),
                AssociatedScopesCount = await _dbContext.Scopes
                    .Where(scope => _dbContext.ApprovalStandards.Any(approvalStandard =>
                        approvalStandard.Id == approvalStandardId && approvalStandard.ApprovalDisciplineId == scope.ApprovalDisciplineId))
                    .CountAsync(cancellationToken)
            };

        public async Task<ApprovalDisciplineDto> CreateApprovalDisciplineAsync(
            ApprovalDisciplineCreateUpdateDto approvalDiscipline,
            CancellationToken cancellationToken)
        {
            var entity = new ApprovalDiscipline();
            Apply(approvalDiscipline, entity);

            _dbContext.ApprovalDisciplines.Add(entity);
            // The entity's Id is read only after SaveChangesAsync, once EF Core has written back
            // the key assigned on save. The log call and the reload below both depend on that.
            await _dbContext.SaveChangesAsync(cancellationToken);
            LogCreatedApprovalDiscipline(_logger, entity.Id);

            // The discipline is reloaded so that the DTO includes its standards and scopes. A null
            // here means the row could not be read back, and that becomes an exception instead of
            // a null result.
            return await GetApprovalDisciplineDtoAsync(entity.Id, cancellationToken)
                   ?? throw new InvalidOperationException($"Created approval discipline {entity.Id} could not be loaded.");
        }

        public async Task<ApprovalDisciplineDto> UpdateApprovalDisciplineAsync(
            ApprovalDiscipline approvalDiscipline,
            ApprovalDisciplineCreateUpdateDto update,
            CancellationToken cancellationToken)
        {
            // Apply changes the caller's entity in place. SaveChangesAsync writes the change only
            // if that instance is tracked by this same context, for example one returned by
            // GetApprovalDisciplineAsync.
            Apply(update, approvalDiscipline);
            await _dbContext.SaveChangesAsync(cancellationToken);
            LogUpdatedApprovalDiscipline(_logger, approvalDiscipline.Id);

            return await GetApprovalDisciplineDtoAsync(approvalDiscipline.Id, cancellationToken)
                   ?? throw new InvalidOperationException($"Updated approval discipline {approvalDiscipline.Id} could not be loaded.");
        }

        public async Task<ApprovalStandardDto> CreateApprovalStandardAsync(
            ApprovalStandardCreateUpdateDto approvalStandard,
            CancellationToken cancellationToken)
        {
            var entity = new ApprovalStandard();
            Apply(approvalStandard, entity);

            _dbContext.ApprovalStandards.Add(entity);
            await _dbContext.SaveChangesAsync(cancellationToken);
            LogCreatedApprovalStandard(_logger, entity.Id, entity.ApprovalDisciplineId);

            // There is no reload here, unlike the discipline path. The DTO is projected from the
            // entity as it stands after the save.
            return ApprovalDisciplineProjection.ToDto(entity);
        }

        public async Task<ApprovalStandardDto> UpdateApprovalStandardAsync(
            ApprovalStandard approvalStandard,
            ApprovalStandardCreateUpdateDto update,
            CancellationToken cancellationToken)
        {
            // Apply also copies ApprovalDisciplineId, so an update can move a standard under a
            // different discipline.
            Apply(update, approvalStandard);
            await _dbContext.SaveChangesAsync(cancellationToken);
            LogUpdatedApprovalStandard(_logger, approvalStandard.Id, approvalStandard.ApprovalDisciplineId);

            return ApprovalDisciplineProjection.ToDto(approvalStandard);
        }

        public async Task DeleteApprovalDisciplineAsync(
            ApprovalDiscipline approvalDiscipline,
            CancellationToken cancellationToken)
        {
            // No check for standards or scopes that refer to the discipline is made here. Callers
            // can read GetApprovalDisciplineAssociationsAsync first to learn how many exist.
            _dbContext.ApprovalDisciplines.Remove(approvalDiscipline);
            await _dbContext.SaveChangesAsync(cancellationToken);
            LogDeletedApprovalDiscipline(_logger, approvalDiscipline.Id);
        }

        public async Task DeleteApprovalStandardAsync(
            ApprovalStandard approvalStandard,
            CancellationToken cancellationToken)
        {
            _dbContext.ApprovalStandards.Remove(approvalStandard);
            await _dbContext.SaveChangesAsync(cancellationToken);
            LogDeletedApprovalStandard(_logger, approvalStandard.Id, approvalStandard.ApprovalDisciplineId);
        }

        /// <summary>
        /// The three queries run with AsNoTracking, so their results stay separate from the tracked
        /// entities the create and update methods just saved. The query for standards and scopes is
        /// skipped when the discipline itself is missing.
        /// </summary>
        private async Task<ApprovalDisciplineDto?> GetApprovalDisciplineDtoAsync(
            int approvalDisciplineId,
            CancellationToken cancellationToken)
        {
            var approvalDiscipline = await _dbContext.ApprovalDisciplines
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == approvalDisciplineId, cancellationToken);

            if (approvalDiscipline == null)
            {
                return null;
            }

            var approvalStandards = await _dbContext.ApprovalStandards
                .AsNoTracking()
                .Where(x => x.ApprovalDisciplineId == approvalDisciplineId)
                .ToListAsync(cancellationToken);

            var scopes = await _dbContext.Scopes
                .AsNoTracking()
                .Where(x => x.ApprovalDisciplineId == approvalDisciplineId)
                .ToListAsync(cancellationToken);

            return ApprovalDisciplineProjection.ToDto(approvalDiscipline, approvalStandards, scopes);
        }

        /// <summary>
        /// Copies every editable field from the DTO, overwriting existing values. No range check
        /// between MinApprovalNumber and MaxApprovalNumber is made here, so the bounds are stored
        /// as given.
        /// </summary>
        private static void Apply(
            ApprovalDisciplineCreateUpdateDto source,
            ApprovalDiscipline target)
        {
            target.Name = source.Name;
            target.Description = source.Description;
            target.EnName = source.EnName;
            target.MinApprovalNumber = source.MinApprovalNumber;
            target.MaxApprovalNumber = source.MaxApprovalNumber;
        }

        private static void Apply(
            ApprovalStandardCreateUpdateDto source,
            ApprovalStandard target)
        {
            target.Name = source.Name;
            target.Description = source.Description;
            target.ApprovalDisciplineId = source.ApprovalDisciplineId;
        }

        /// <summary>
        /// The logging source generator supplies the body of this partial method from the
        /// attribute. Each action in this repository has its own EventId, from 2004 to 2009, so log
        /// filters can tell them apart.
        /// </summary>
        [LoggerMessage(
            EventId = 2004,
            Level = LogLevel.Information,
            Message = "Created approval discipline {ApprovalDisciplineId}")]
        private static partial void LogCreatedApprovalDiscipline(ILogger logger, int approvalDisciplineId);

        [LoggerMessage(
            EventId = 2005,
            Level = LogLevel.Information,
            Message = "Updated approval discipline {ApprovalDisciplineId}")]
        private static partial void LogUpdatedApprovalDiscipline(ILogger logger, int approvalDisciplineId);

        /// <summary>
        /// The discipline id is taken as int?, so the standard's ApprovalDisciplineId is logged as
        /// it is, including null.
        /// </summary>
        [LoggerMessage(
            EventId = 2006,
            Level = LogLevel.Information,
            Message = "Created approval standard {ApprovalStandardId}. ApprovalDisciplineId={ApprovalDisciplineId}")]
        private static partial void LogCreatedApprovalStandard(
            ILogger logger,
            int approvalStandardId,
            int? approvalDisciplineId);

        [LoggerMessage(
            EventId = 2007,
            Level = LogLevel.Information,
            Message = "Updated approval standard {ApprovalStandardId}. ApprovalDisciplineId={ApprovalDisciplineId}")]
        private static partial void LogUpdatedApprovalStandard(
            ILogger logger,
            int approvalStandardId,
            int? approvalDisciplineId);

        [LoggerMessage(
            EventId = 2008,
            Level = LogLevel.Information,
            Message = "Deleted approval discipline {ApprovalDisciplineId}")]
        private static partial void LogDeletedApprovalDiscipline(ILogger logger, int approvalDisciplineId);

        [LoggerMessage(
            EventId = 2009,
            Level = LogLevel.Information,
            Message = "Deleted approval standard {ApprovalStandardId}. ApprovalDisciplineId={ApprovalDisciplineId}")]
        private static partial void LogDeletedApprovalStandard(
            ILogger logger,
            int approvalStandardId,
            int? approvalDisciplineId);
    }
}
