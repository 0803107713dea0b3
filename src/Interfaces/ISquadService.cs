/*
 * Declares squad operations in three groups: paged creation, reading, updating and deleting of
 * squads, user membership of a squad, and the locations and branches tied to a squad.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces;

public interface ISquadService
{
    Task<PagedResult<SquadDto>> GetSquadsAsync(QueryParameters request);
    Task<SquadDetailDto?> GetSquadByIdAsync(Guid id);
    /// <summary>
    /// The creator's Guid is passed apart from the DTO, as the assigner's Guid is in
    /// AssignUsersToSquadAsync.
    /// </summary>
    Task<SquadDto> CreateSquadAsync(CreateSquadDto request, Guid createdBy);
    Task<SquadDto> UpdateSquadAsync(Guid id, UpdateSquadDto request);
    Task DeleteSquadAsync(Guid id);
    
    Task<IEnumerable<SquadUserDto>> GetSquadUsersAsync(Guid squadId);
    Task AssignUsersToSquadAsync(Guid squadId, List<AssignUsersToSquadDto> request, Guid assignedBy);
    Task RemoveUserFromSquadAsync(Guid squadId, Guid userId);
    /// <summary>
    /// The nullable Guid return means a user resolves to at most one squad, or none.
    /// </summary>
    Task<Guid?> GetUserSquadAsync(Guid userId);
    
    Task<IEnumerable<SquadLocationDetailDto>> GetSquadLocationsAsync(Guid squadId, string? organizationCode = null);
    Task<IEnumerable<SquadLocationDto>> GetSquadLocationBranchesAsync(Guid squadId, int organizationId, string? branchName = null);
}
