namespace MembershipPortal.Application.DTOs;

/// <summary>
/// Squad user response DTO (Squad Leaders and Members)
/// </summary>
public record SquadUserDto(
    Guid Id,
    Guid UserId,
    string UserName,  // Email/Username
    bool IsLeader,
    DateTime AssignedAt
);

/// <summary>
/// Assign users to squad DTO (for /users endpoint)
/// </summary>
public record AssignUsersToSquadDto(
    Guid UserId,
    bool IsLeader
);
