/*
 * Immutable request records for creating and updating membership types.
 */
namespace MembershipPortal.Application.DTOs;

public record CreateMembershipTypeDto(
    string Name,
    string DisplayName,
    decimal Fee,
    string? Description,
    bool IsActive,
    int SortOrder);

/// <summary>
/// Mirrors the create record field for field.
/// </summary>
public record UpdateMembershipTypeDto(
    string Name,
    string DisplayName,
    decimal Fee,
    string? Description,
    bool IsActive,
    int SortOrder);
