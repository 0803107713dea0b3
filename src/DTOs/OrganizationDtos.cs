/*
 * Records carrying organization data for reading, creating and updating; only the read record
 * includes Id and CreatedAt.
 */
namespace MembershipPortal.Application.DTOs;

public record OrganizationDto(
    int Id,
    string Code,
    string Name,
    string Type,
    bool IsActive,
    DateTime CreatedAt);

public record CreateOrganizationDto(
    string Code,
    string Name,
    string Type,
    bool IsActive);

public record UpdateOrganizationDto(
    string Code,
    string Name,
    string Type,
    bool IsActive);
