/*
 * Reads, creates and updates organizations, returning them as DTOs. Reads go straight to the
 * repository. Writes stage the change through the repository and then commit it with one
 * SaveChangesAsync call on the unit of work, so nothing is stored until that call. A code must be
 * unique ignoring letter case, and this is checked with a query before each create or update.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Services;

public class OrganizationService : IOrganizationService
{
    private readonly IRepository<Organization,int> _repository;
    private readonly IUnitOfWork _unitOfWork;

    public OrganizationService(
        IRepository<Organization,int> repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<PagedResult<OrganizationDto>> GetAllOrganizationsAsync(QueryParameters request)
    {
        var pagedOrganizations = await _repository.GetPagedAsync(request);
        // The repository does the paging from the request, and Map turns each organization on the
        // returned page into a DTO.
        return pagedOrganizations.Map(o => o.ToDto());
    }

    public async Task<OrganizationDto?> GetOrganizationByIdAsync(int id)
    {
        var organization = await _repository.GetByIdAsync(id);
        // An unknown id gives null instead of an exception.
        return organization?.ToDto();
    }

    public async Task<OrganizationDto> CreateOrganizationAsync(CreateOrganizationDto dto)
    {
        // Both sides are lower-cased, so "ABC" and "abc" count as the same code.
        var exists = await _repository.ExistsAsync(o => o.Code.ToLower() == dto.Code.ToLower());
        if (exists)
        {
            throw new InvalidOperationException("Organization with this code already exists");
        }

        var organization = new Organization(
            dto.Code,
            dto.Name, 
            dto.Type, 
            dto.IsActive);

        await _repository.AddAsync(organization);
        await _unitOfWork.SaveChangesAsync();

        return organization.ToDto();
    }

    public async Task<OrganizationDto> UpdateOrganizationAsync(int id, UpdateOrganizationDto dto)
    {
        var organization = await _repository.GetByIdAsync(id);
        if (organization == null)
        {
            // A missing organization throws ArgumentException here, while a duplicate code throws
            // InvalidOperationException below.
            throw new ArgumentException("Organization not found");
        }

        // The organization's own row is left out of the check. So id 5 may keep its code or change
        // only its case, from "ABC" to "abc", while another row holding "abc" still blocks the
        // update.
        var codeExists = await _repository.ExistsAsync(o =>
            o.Id != id && o.Code.ToLower() == dto.Code.ToLower());

        if (codeExists)
        {
            throw new InvalidOperationException("Organization with this code already exists");
        }

        organization.SetCode(dto.Code);
        organization.SetName(dto.Name);
        organization.SetType(dto.Type);
        organization.SetIsActive(dto.IsActive);

        _repository.Update(organization);
        await _unitOfWork.SaveChangesAsync();

        return organization.ToDto();
    }

}
