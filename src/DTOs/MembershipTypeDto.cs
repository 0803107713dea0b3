/*
 * Immutable record describing a membership type with its fee, active flag and sort order.
 */
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.DTOs;

public record MembershipTypeDto(
    int Id,
    string Name,
    string DisplayName,
    decimal Fee,
    string? Description,
    bool IsActive,
    int SortOrder
);
