/*
 * Manages application users, using ASP.NET Core Identity's UserManager for the user records and
 * repositories plus the unit of work for user-role links. Creating checks that the email is
 * unique, creates the user with a password, and then adds role links. Updating saves the user
 * fields, deletes all role links and inserts the requested ones. Lookups return null when a user
 * is not found.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces.Auth;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities.Auth;
using Microsoft.AspNetCore.Identity;

namespace MembershipPortal.Application.Services;

public class ApplicationUserService : IApplicationUserService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly IRepository<ApplicationUser, Guid> _userRepository;
    private readonly IRepository<ApplicationUserRole, Guid> _userRoleRepository;

    public ApplicationUserService(UserManager<ApplicationUser> userManager, IRepository<ApplicationUser, Guid> userRepository,
        IRepository<ApplicationUserRole, Guid> userRoleRepository, IUnitOfWork unitOfWork)
    {
        _userManager = userManager;
        _userRepository = userRepository;
        _userRoleRepository = userRoleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<PagedResult<ApplicationUserDto>> GetListAsync(QueryParameters request)
    {
        var users = await _userRepository.GetPagedWithIncludesAsync(request);
        return users.Map(m => m.ToDto());
    }

    public async Task<ApplicationUserWithRolesDto?> GetUserWithRolesAsync(Guid userId)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        // Unlike UpdateAsync, a missing user yields null rather than an exception.
        if (user is null) return null;

        var roles = await GetRolesByUserIdAsync(user.Id);

        return user.ToUserWithRolesDto(roles);
    }

    public async Task<Guid> CreateAsync(CreateApplicationUserDto request)
    {
        // A duplicate email is rejected with InvalidOperationException before Identity is asked to
        // create anything.
        var existingUser = await _userManager.FindByEmailAsync(request.Email);
        if (existingUser is not null) throw new InvalidOperationException("Email already exists");

        // The email doubles as the user name, and the address is marked confirmed at creation.
        var user = new ApplicationUser
        {
            UserName = request.Email,
            Email = request.Email,
            Name = request.Name,
            EmailConfirmed = true
        };

        var result = await _userManager.CreateAsync(user, request.Password);

        // Identity errors such as a rejected password are collapsed into one generic message, and
        // IdentityResult.Errors is not passed on.
        if (!result.Succeeded)
            throw new InvalidOperationException("Failed to create User");

        // Roles are linked only after the user exists; a role id that is not a valid Guid throws
        // there, leaving the user stored without roles.
        await CreateApplicationUserRoles(user.Id, request.Roles);
        
        return user.Id;
    }

    public async Task<ApplicationUserDto> UpdateAsync(Guid userId, UpdateApplicationUserDto request)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        if (user is null)
            throw new InvalidOperationException("User not found");

        // Update basic fields
        user.Email = request.Email;
        user.UserName = request.UserName;
        user.Name = request.Name;

        // UserManager.UpdateAsync persists the new email, user name and name; the role changes
        // below are separate saves.
        var resultUser = await _userManager.UpdateAsync(user);
        if (!resultUser.Succeeded)
            throw new InvalidOperationException("Failed to update user");

        // Remove existing roles
        var existingRoles = (await _userRoleRepository.FindWithIncludesAsync(
            e => e.UserId == userId)).ToList();

        // All current links are removed and committed before the requested ones are added, so the
        // role set is replaced rather than merged.
        if (existingRoles.Count > 0)
        {
            _userRoleRepository.RemoveRange(existingRoles);
            await _unitOfWork.SaveChangesAsync();
        }

        // Assign new roles
        await CreateApplicationUserRoles(userId, request.Roles);

        return user.ToDto();
    }

    public async Task<ApplicationUserDto?> GetAsync(Guid userId)
    {
        var user = await _userManager.FindByIdAsync(userId.ToString());
        return user?.ToDto();
    }

    public async Task<List<ApplicationRoleDto>> GetRolesByUserIdAsync(Guid userId)
    {
        var roleData = await _userRoleRepository.FindWithIncludesAsync(e => e.UserId == userId, e => e.Role);
        // Null role fields become empty strings in the DTO.
        return [.. roleData.Select(e => new ApplicationRoleDto(e.RoleId, e.Role.Name ?? string.Empty, e.Role.NormalizedName ?? string.Empty, e.Role.Description ?? string.Empty, e.Role.ConcurrencyStamp ?? string.Empty))];
    }

    public async Task CreateApplicationUserRoles(Guid userId, List<string> roleIds)
    {
        // Each string goes through Guid.Parse, which throws FormatException on a malformed id; an
        // empty list still calls AddRangeAsync and SaveChangesAsync.
        var roles = roleIds.Select(e => new ApplicationUserRole
        {
            UserId = userId,
            RoleId = Guid.Parse(e)
        }).ToList();

        await _userRoleRepository.AddRangeAsync(roles);
        await _unitOfWork.SaveChangesAsync();
    }
}
