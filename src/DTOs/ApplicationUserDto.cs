/*
 * Positional records for a user's account, confirmation and lockout state, plus a wrapper that
 * pairs one such user with a list of role records.
 */
namespace MembershipPortal.Application.DTOs;

public record ApplicationUserDto(
    Guid Id,
    string? UserName,
    string? Email,
    bool EmailConfirmed,
    string? PhoneNumber,
    bool PhoneNumberConfirmed,
    bool TwoFactorEnabled,
    bool LockoutEnabled,
    DateTimeOffset? LockoutEnd,
    int AccessFailedCount,
    string? Name
);

public record ApplicationUserWithRolesDto(
    ApplicationUserDto User,
    List<ApplicationRoleDto> Roles
);
