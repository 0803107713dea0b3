/*
 * Lists, reads, creates and updates membership types through the generic repository, committing
 * each write with the unit of work. Names are checked for case-insensitive uniqueness before every
 * create and update.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Services;

public class MembershipTypeService : IMembershipTypeService
{
    private readonly IRepository<MembershipType, int> _repository;
    private readonly IUnitOfWork _unitOfWork;

    public MembershipTypeService(IRepository<MembershipType, int> repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<PagedResult<MembershipTypeDto>> GetAllMembershipTypesAsync(QueryParameters request)
    {
        var pagedResult = await _repository.GetPagedAsync(request);

        return pagedResult.Map(m => m.ToDto());
    }

    public async Task<MembershipTypeDto?> GetMembershipTypeByIdAsync(int id)
    {
        var membershipType = await _repository.GetByIdAsync(id);
        return membershipType?.ToDto();
    }

    public async Task<MembershipTypeDto> CreateMembershipTypeAsync(CreateMembershipTypeDto dto)
    {
        // Both sides are lower-cased, so "Gold" and "gold" count as the same name.
        if (await _repository.ExistsAsync(mt => mt.Name.ToLower() == dto.Name.ToLower()))
        {
            throw new InvalidOperationException("Membership type with this name already exists");
        }

        var membershipType = new MembershipType(dto.Name, dto.DisplayName, dto.Fee, dto.Description, dto.IsActive, dto.SortOrder);
        await _repository.AddAsync(membershipType);
        await _unitOfWork.SaveChangesAsync();

        // The returned DTO is mapped from the in-memory entity rather than read back from the
        // repository.
        return membershipType.ToDto();
    }

    public async Task<MembershipTypeDto> UpdateMembershipTypeAsync(int id, UpdateMembershipTypeDto dto)
    {
        var membershipType = await _repository.GetByIdAsync(id);
        if (membershipType == null) throw new ArgumentException("Membership type not found");
        // The type's own id is excluded, so saving the type under its current name passes, while
        // taking another type's name fails.
        if (await _repository.ExistsAsync(mt => mt.Id != id && mt.Name.ToLower() == dto.Name.ToLower()))
        {
            throw new InvalidOperationException("Membership type with this name already exists");
        }

        // Every field is overwritten from the DTO, unlike the member update, so callers must send
        // all values and not only the changed ones.
        membershipType.SetName(dto.Name);
        membershipType.SetDisplayName(dto.DisplayName);
        membershipType.SetFee(dto.Fee);
        membershipType.SetDescription(dto.Description);
        membershipType.SetIsActive(dto.IsActive);
        membershipType.SetSortOrder(dto.SortOrder);
        
        _repository.Update(membershipType);
        await _unitOfWork.SaveChangesAsync();

        // As with create, the result is mapped from the updated entity in memory without a fresh
        // read.
        return membershipType.ToDto();
    }

}
