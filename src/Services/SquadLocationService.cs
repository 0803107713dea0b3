/*
 * Both public lookups go through one filtered query. One narrows the results to an organization
 * and the other does not, and each matches an optional search term against the organization code,
 * the organization name and the branch name. Results are sorted by organization name, then by
 * branch name, and mapped to dropdown rows.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Services;

/// <summary>
/// Squad locations for dropdowns. The search term matches, ignoring case, part of the
/// organization's code or name or of the branch name.
/// </summary>
public class SquadLocationService : ISquadLocationService
{
    private readonly IRepository<SquadLocation, Guid> _squadLocationRepository;

    public SquadLocationService(IRepository<SquadLocation, Guid> squadLocationRepository)
    {
        _squadLocationRepository = squadLocationRepository;
    }

    public Task<List<SquadLocationListDto>> GetSquadLocationsAsync(string? searchTerm = null) =>
        FindSquadLocationsAsync(null, searchTerm);

    public Task<List<SquadLocationListDto>> GetOrganizationSquadLocationsAsync(int organizationId, string? searchTerm = null) =>
        FindSquadLocationsAsync(organizationId, searchTerm);

    private async Task<List<SquadLocationListDto>> FindSquadLocationsAsync(int? organizationId, string? searchTerm)
    {
        // The term is lowercased once and compared with lowercased columns, so "MAI" finds branch
        // "Main"; only a null term skips the text filter.
        var term = searchTerm?.ToLower();
        // The include loads Organization, which both the filter and ToSquadLocationListDto read.
        var locations = await _squadLocationRepository.FindWithIncludesAsync(l =>
            (organizationId == null || l.OrganizationId == organizationId)
            && (term == null
                || l.Organization.Code.ToLower().Contains(term)
                || l.Organization.Name.ToLower().Contains(term)
                || l.BranchName.ToLower().Contains(term)),
            l => l.Organization);

        return [.. locations.OrderBy(l => l.Organization.Name).ThenBy(l => l.BranchName).Select(l => l.ToSquadLocationListDto())];
    }
}
