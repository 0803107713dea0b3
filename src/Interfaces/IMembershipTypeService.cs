/*
 * Asynchronous contract for membership types keyed by int: a paged listing, a lookup that may
 * return null, and create and update calls returning the resulting DTO.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces;

public interface IMembershipTypeService
{
    Task<PagedResult<MembershipTypeDto>> GetAllMembershipTypesAsync(QueryParameters request);
    Task<MembershipTypeDto?> GetMembershipTypeByIdAsync(int id);
    Task<MembershipTypeDto> CreateMembershipTypeAsync(CreateMembershipTypeDto dto);
    Task<MembershipTypeDto> UpdateMembershipTypeAsync(int id, UpdateMembershipTypeDto dto);
}
