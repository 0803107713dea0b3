/*
 * Asynchronous contract for organizations keyed by int, with paged queries, a lookup that may
 * return null, and create and update calls that return an OrganizationDto.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces;

public interface IOrganizationService
{
    Task<PagedResult<OrganizationDto>> GetAllOrganizationsAsync(QueryParameters request);
    Task<OrganizationDto?> GetOrganizationByIdAsync(int id);
    Task<OrganizationDto> CreateOrganizationAsync(CreateOrganizationDto dto);
    Task<OrganizationDto> UpdateOrganizationAsync(int id, UpdateOrganizationDto dto);
}
