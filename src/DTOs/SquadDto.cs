/*
 * Records that carry squad data through the application layer: create and update inputs with
 * nested location lists, a summary view with counts, and a detail view with full user and location
 * lists.
 */
using System;
using System.Collections.Generic;

namespace MembershipPortal.Application.DTOs
{
    /// <summary>
    /// Holds counts instead of the user and location lists carried by SquadDetailDto.
    /// </summary>
    public record SquadDto(
        Guid Id,
        string Code,
        string Name,
        string Description,
        bool IsActive,
        int UserCount,
        int LocationCount,
        DateTime CreatedAt);

    public record CreateSquadDto(
        string Code,
        string Name,
        string Description,
        bool IsActive,
        List<CreateSquadLocationDto> Locations);

    /// <summary>
    /// IsActive is nullable here, unlike in CreateSquadDto.
    /// </summary>
    public record UpdateSquadDto(
        string Code,
        string Name,
        string Description,
        bool? IsActive,
        List<UpdateSquadLocationDto> Locations);

    public record SquadDetailDto(
        Guid Id,
        string Code,
        string Name,
        string Description,
        bool IsActive,
        List<SquadUserDto> Users,
        List<SquadLocationDto> Locations,
        DateTime CreatedAt);
}
