/*
 * Maps approval fees and approval types between domain entities and DTOs in both directions. On
 * reads, a fee entity becomes an ApprovalFeeDto, with its approval type converted through
 * ToApprovalTypeDto. On writes, a create/update DTO either builds a new fee entity or overwrites
 * the fields of an existing one.
 */
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Lookup;
using BririNia.Domain.Utility;
using ApprovalFeeEntity = BririNia.Domain.Model.ApprovalFee;
using ApprovalTypeEntity = BririNia.Domain.Model.ApprovalType;

namespace BririNia.Persistence.Features.ControlFees;

public static class ControlFeeMapper
{
    public static ApprovalFeeDto ToApprovalFeeDto(ApprovalFeeEntity approvalFee)
    {
        return new ApprovalFeeDto
        {
            Id = approvalFee.Id,
            ApprovalType = approvalFee.ApprovalType == null
                ? null
                : ToApprovalTypeDto(approvalFee.ApprovalType),
            ApprovalTypeId = approvalFee.ApprovalTypeId,
            PriceCode = approvalFee.PriceCode,
            Fee = approvalFee.Fee,
            Interval = approvalFee.Interval,
            Description = approvalFee.Description
        };
    }

    public static List<ApprovalFeeDto> ToApprovalFeeDtos(IEnumerable<ApprovalFeeEntity> approvalFees)
    {
        return approvalFees.Select(ToApprovalFeeDto).ToList();
    }

    public static ApprovalFeeEntity ToApprovalFee(ApprovalFeeCreateUpdateDto approvalFeeDto)
    {
        // Id and the ApprovalType navigation are not set here, so both stay at their defaults on
        // the new entity.
        return new ApprovalFeeEntity
        {
            ApprovalTypeId = approvalFeeDto.ApprovalTypeId,
            PriceCode = approvalFeeDto.PriceCode,
            Fee = approvalFeeDto.Fee,
            Interval = approvalFeeDto.Interval,
            Description = approvalFeeDto.Description
        };
    }

    /// <summary>
    /// Overwrites every editable field from source, including nulls or defaults. Id and the
    /// ApprovalType navigation on target are left unchanged.
    /// </summary>
    public static void UpdateApprovalFee(
        ApprovalFeeCreateUpdateDto source,
        ApprovalFeeEntity target)
    {
        target.ApprovalTypeId = source.ApprovalTypeId;
        target.PriceCode = source.PriceCode;
        target.Fee = source.Fee;
        target.Interval = source.Interval;
        target.Description = source.Description;
    }

    public static ApprovalTypeDto ToApprovalTypeDto(ApprovalTypeEntity approvalType)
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

    /// <summary>
    /// The DTO carries the numeric value of ApprovalTypeId, so its Id equals the cast of the domain
    /// value.
    /// </summary>
    private static int MapApprovalTypeIdToInt(ApprovalTypeId id)
    {
        return (int)id;
    }
}
