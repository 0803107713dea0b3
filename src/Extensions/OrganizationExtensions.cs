/*
 * Copies an organization's id, code, name, type, active flag and creation time straight into its
 * DTO without transformation.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class OrganizationExtensions
{
    public static OrganizationDto ToDto(this Organization organization) => new(
        organization.Id,
        organization.Code,
        organization.Name,
        organization.Type,
        organization.IsActive,
        organization.CreatedAt
    );
}
