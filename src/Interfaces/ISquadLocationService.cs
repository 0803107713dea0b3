/*
 * Declares squad location searches, across all locations or within one organization's, each with
 * an optional search term defaulting to null.
 */
using MembershipPortal.Application.DTOs;

namespace MembershipPortal.Application.Interfaces;

public interface ISquadLocationService
{
    Task<List<SquadLocationListDto>> GetSquadLocationsAsync(string? searchTerm = null);
    Task<List<SquadLocationListDto>> GetOrganizationSquadLocationsAsync(int organizationId, string? searchTerm = null);
}
