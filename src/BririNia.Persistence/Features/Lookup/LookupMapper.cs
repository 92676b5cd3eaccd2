/*
 * Converts domain lookup entities into application-layer DTOs: each entity has a single-item
 * method and a list method that projects a sequence through it into a materialized List. Follow-up
 * types are the one composite case, where the caller supplies results already grouped by type id
 * and each type DTO gets its own results embedded. The methods keep no state and are called by
 * LookupQuery for cached reads and by ScopeRepository after a save.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.Addresses;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductGroups;

namespace BririNia.Persistence.Features.Lookup;

public static class LookupMapper
{
    /// <summary>
    /// Copies fields one-to-one; ScopeRepository also calls this on an entity it has just saved, so
    /// the DTO reflects whatever the save left on it.
    /// </summary>
    public static ScopeDto ToScopeDto(Scopes scope)
    {
        return new ScopeDto
        {
            Id = scope.Id,
            Name = scope.Name,
            ApprovalDisciplineId = scope.ApprovalDisciplineId
        };
    }

    /// <summary>
    /// Each list method ends in ToList, so the source is enumerated once here and the caller gets a
    /// finished list it can cache without re-running the query.
    /// </summary>
    public static List<ScopeDto> ToScopeDtos(IEnumerable<Scopes> scopes)
    {
        return scopes.Select(ToScopeDto).ToList();
    }

    /// <summary>
    /// Id goes through MapApprovalTypeIdToInt because the entity's Id is an ApprovalTypeId while
    /// the DTO exposes an int.
    /// </summary>
    public static ApprovalTypeDto ToApprovalTypeDto(ApprovalType approvalType)
    {
        return new ApprovalTypeDto
        {
            Id = MapApprovalTypeIdToInt(approvalType.Id),
            Name = approvalType.Name,
            Description = approvalType.Description,
            DescriptionEnglish = approvalType.DescriptionEnglish,
            Code = approvalType.Code
        };
    }

    public static List<ApprovalTypeDto> ToApprovalTypeDtos(IEnumerable<ApprovalType> approvalTypes)
    {
        return approvalTypes.Select(ToApprovalTypeDto).ToList();
    }

    public static ApprovalStatusDto ToApprovalStatusDto(ApprovalStatus approvalStatus)
    {
        return new ApprovalStatusDto
        {
            Id = approvalStatus.Id,
            Name = approvalStatus.Name
        };
    }

    public static List<ApprovalStatusDto> ToApprovalStatusDtos(IEnumerable<ApprovalStatus> approvalStatuses)
    {
        return approvalStatuses.Select(ToApprovalStatusDto).ToList();
    }

    public static CountryDto ToCountryDto(Country country)
    {
        return new CountryDto
        {
            Id = country.Id,
            Name = country.Name,
            Code = country.Code
        };
    }

    public static List<CountryDto> ToCountryDtos(IEnumerable<Country> countries)
    {
        return countries.Select(ToCountryDto).ToList();
    }

    public static CprGroupDto ToCprGroupDto(CprGroup cprGroup)
    {
        return new CprGroupDto
        {
            Id = cprGroup.Id,
            Name = cprGroup.Name
        };
    }

    public static List<CprGroupDto> ToCprGroupDtos(IEnumerable<CprGroup> cprGroups)
    {
        return cprGroups.Select(ToCprGroupDto).ToList();
    }

    public static BririNia.Application.Features.FollowUps.FollowUpFrequencyDto ToFollowUpFrequencyDto(FollowUpFrequency followUpFrequency)
    {
        return new BririNia.Application.Features.FollowUps.FollowUpFrequencyDto
        {
            Id = followUpFrequency.Id,
            Name = followUpFrequency.Name,
            Frequency = followUpFrequency.Frequency,
            Interval = followUpFrequency.Interval
        };
    }

    public static List<BririNia.Application.Features.FollowUps.FollowUpFrequencyDto> ToFollowUpFrequencyDtos(IEnumerable<FollowUpFrequency> followUpFrequencies)
    {
        return followUpFrequencies.Select(ToFollowUpFrequencyDto).ToList();
    }

    /// <summary>
    /// Type is always null, so a result DTO carries only TypeId and never holds a reference back to
    /// a FollowUpTypeDto.
    /// </summary>
    public static BririNia.Application.Features.FollowUps.FollowUpResultDto ToFollowUpResultDto(FollowUpResult followUpResult)
    {
        return new BririNia.Application.Features.FollowUps.FollowUpResultDto
        {
            Id = followUpResult.Id,
            Type = null,
            TypeId = followUpResult.TypeId,
            Name = followUpResult.Name
        };
    }

    public static List<BririNia.Application.Features.FollowUps.FollowUpResultDto> ToFollowUpResultDtos(IEnumerable<FollowUpResult> followUpResults)
    {
        return followUpResults.Select(ToFollowUpResultDto).ToList();
    }

    /// <summary>
    /// Result DTOs are built inline in the same shape as ToFollowUpResultDto. No filtering by
    /// TypeId happens here, so whatever results the caller passes are embedded as given.
    /// </summary>
    public static BririNia.Application.Features.FollowUps.FollowUpTypeDto ToFollowUpTypeDto(
        FollowUpType followUpType,
        IEnumerable<FollowUpResult>? followUpResults = null
    )
    {
        return new BririNia.Application.Features.FollowUps.FollowUpTypeDto
        {
            Id = followUpType.Id,
            Name = followUpType.Name,
            Code = followUpType.Code,
            FollowUpResults = (followUpResults ?? Enumerable.Empty<FollowUpResult>())
                .Select(result => new BririNia.Application.Features.FollowUps.FollowUpResultDto
                {
                    Id = result.Id,
                    Type = null,
                    TypeId = result.TypeId,
                    Name = result.Name
                })
                .ToList()
        };
    }

    /// <summary>
    /// Example: results with TypeId 1, 1 and 2 arrive as {1: [a, b], 2: [c]}; type 1 gets a and b,
    /// type 2 gets c, and a type with Id 3 gets an empty list.
    /// </summary>
    public static List<BririNia.Application.Features.FollowUps.FollowUpTypeDto> ToFollowUpTypeDtos(
        IEnumerable<FollowUpType> followUpTypes,
        IReadOnlyDictionary<int, List<FollowUpResult>> followUpResultsByTypeId
    )
    {
        return followUpTypes
            .Select(followUpType => ToFollowUpTypeDto(
                followUpType,
                followUpResultsByTypeId.GetValueOrDefault(followUpType.Id) ?? new List<FollowUpResult>()
            ))
            .ToList();
    }

    public static GroupDto ToGroupDto(Group group)
    {
        return new GroupDto
        {
            Id = group.Id,
            Name = group.Name
        };
    }

    public static List<GroupDto> ToGroupDtos(IEnumerable<Group> groups)
    {
        return groups.Select(ToGroupDto).ToList();
    }

    /// <summary>
    /// Explicit int cast, so the DTO holds the id's underlying numeric value.
    /// </summary>
    private static int MapApprovalTypeIdToInt(ApprovalTypeId id)
    {
        return (int)id;
    }
}
