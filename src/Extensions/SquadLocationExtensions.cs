/*
 * Flattens a squad location and its loaded organization into the list row that
 * SquadLocationService returns; the display name joins the organization name and the branch name
 * with " - ", so organization Bank with branch East shows as "Bank - East".
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class SquadLocationExtensions
{
    /// <summary>
    /// Needs Organization loaded. SquadCode and SquadName carry the organization's code and name.
    /// </summary>
    public static SquadLocationListDto ToSquadLocationListDto(this SquadLocation location) => new()
    {
        SquadLocationId = location.Id,
        DisplayName = location.Organization.Name + " - " + location.BranchName,
        SquadCode = location.Organization.Code,
        SquadName = location.Organization.Name,
        OrganizationCode = location.Organization.Code,
        OrganizationName = location.Organization.Name,
        BranchName = location.BranchName
    };
}
