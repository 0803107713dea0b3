/*
 * Maps squads to a summary that only counts members and locations, or to a detail that expands
 * each one into its own DTO through the user and location mappers below. SquadUsers and
 * SquadLocations must be populated for either shape.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class SquadExtensions
{
    public static SquadDto ToSquadDto(this Squad squad) => new(
        squad.Id,
        squad.Code,
        squad.Name,
        squad.Description,
        squad.IsActive,
        squad.SquadUsers.Count,
        squad.SquadLocations.Count,
        squad.CreatedAt
    );

    public static SquadDetailDto ToSquadDetailDto(this Squad squad) => new(
        squad.Id,
        squad.Code,
        squad.Name,
        squad.Description,
        squad.IsActive,
        squad.SquadUsers.Select(m => m.ToSquadUserDto())
            .ToList(),
        squad.SquadLocations.Select(l => l.ToSquadLocationDto())
            .ToList(),
        squad.CreatedAt
    );

    /// <summary>
    /// Reads the user's name through User, so that navigation must be loaded.
    /// </summary>
    public static SquadUserDto ToSquadUserDto(this SquadUser user) => new(
        user.Id,
        user.UserId,
        user.User.Name,
        user.IsLeader,
        user.AssignedAt
    );

    public static SquadLocationDto ToSquadLocationDto(this SquadLocation location) => new(
        location.Id,
        location.OrganizationId,
        location.BranchName
    );

    /// <summary>
    /// Adds the organization code and name on top of ToSquadLocationDto's ids and branch, which
    /// requires Organization to be loaded.
    /// </summary>
    public static SquadLocationDetailDto ToSquadLocationDetailDto(this SquadLocation location) => new(
        location.Id,
        location.OrganizationId,
        location.Organization.Code,
        location.Organization.Name,
        location.BranchName
    );
}
