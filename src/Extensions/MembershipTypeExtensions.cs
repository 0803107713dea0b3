/*
 * Copies a membership type's fields, including fee, active flag and sort order, one-for-one into
 * its DTO with no derived values.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class MembershipTypeExtensions
{
    public static MembershipTypeDto ToDto(this MembershipType membershipType) => new(
        membershipType.Id,
        membershipType.Name,
        membershipType.DisplayName,
        membershipType.Fee,
        membershipType.Description,
        membershipType.IsActive,
        membershipType.SortOrder
    );
}
