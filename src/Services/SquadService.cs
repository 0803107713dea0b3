/*
 * Manages squads, their locations and their user assignments on top of repositories and a unit of
 * work. Reads go straight to repository queries and map entities to DTOs through extension
 * methods. Each write method stages its changes through the repositories and then calls
 * SaveChangesAsync once, so a squad is committed together with its locations or assignments. Squad
 * codes are kept unique case-insensitively, and each user is checked through the Identity
 * UserManager before being assigned.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Domain.Entities.Auth;
using Microsoft.AspNetCore.Identity;

namespace MembershipPortal.Application.Services
{
    public class SquadService : ISquadService
    {
        private readonly IRepository<SquadLocation, Guid> _squadLocationRepository;
        private readonly ISquadRepository _squadRepository;
        private readonly IRepository<SquadUser, Guid> _squadUserRepository;
        private readonly IUnitOfWork _unitOfWork;
        private readonly UserManager<ApplicationUser> _userManager;

        public SquadService(UserManager<ApplicationUser> userManager, ISquadRepository squadRepository, IRepository<SquadUser, Guid> squadUserRepository, IRepository<SquadLocation, Guid> squadLocationRepository, IUnitOfWork unitOfWork)
        {
            _userManager = userManager;
            _squadRepository = squadRepository;
            _squadUserRepository = squadUserRepository;
            _squadLocationRepository = squadLocationRepository;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Loads one page with SquadUsers and SquadLocations included, then maps each squad on the
        /// page to a SquadDto while keeping the paging data.
        /// </summary>
        public async Task<PagedResult<SquadDto>> GetSquadsAsync(QueryParameters request)
        {
            return (await _squadRepository.GetPagedWithIncludesAsync(request, s => s.SquadUsers, s => s.SquadLocations)).Map(s => s.ToSquadDto());
        }

        public async Task<SquadDetailDto?> GetSquadByIdAsync(Guid id)
        {
            // Returns null instead of throwing when the repository finds no squad with that id.
            return (await _squadRepository.GetSquadWithDetailsAsync(id))?.ToSquadDetailDto();
        }

        public async Task<SquadDto> CreateSquadAsync(CreateSquadDto request, Guid createdBy)
        {
            // Codes are compared lower-cased, so ABC and abc collide; the check runs before
            // anything is staged.
            if (await _squadRepository.ExistsAsync(s => s.Code.ToLower() == request.Code.ToLower()))
                throw new InvalidOperationException("Squad with this name already exists");

            var squad = new Squad(request.Code, request.Name, request.IsActive);
            squad.SetCreatedBy(createdBy);
            // A null Description leaves the description as the constructor set it.
            if (request.Description != null)
            {
                squad.SetDescription(request.Description);
            }

            await _squadRepository.AddAsync(squad);

            if (request.Locations.Count > 0)
            {
                // The locations use squad.Id before any save, so the id must already be set when
                // the Squad is constructed.
                var locations = request.Locations.Select(l =>
                    new SquadLocation(squad.Id, l.OrganizationId, l.BranchName)).ToList();

                await _squadLocationRepository.AddRangeAsync(locations);
                // Attaching the locations to the entity lets the returned DTO include them without
                // another query.
                squad.SquadLocations = locations;
            }

            await _unitOfWork.SaveChangesAsync();
            return squad.ToSquadDto();
        }

        public async Task<SquadDto> UpdateSquadAsync(Guid id, UpdateSquadDto request)
        {
            var squad = await _squadRepository.GetByIdAsync(id);
            if (squad == null)
                throw new ArgumentException("Squad not found");

            // The squad itself is excluded, so keeping its own code does not count as a duplicate.
            if (await _squadRepository.ExistsAsync(s => s.Id != id && s.Code.ToLower() == request.Code.ToLower()))
                throw new InvalidOperationException("Squad with this code already exists");

            // A null or whitespace Name keeps the current name, whereas a non-null Description,
            // even an empty one, replaces the old description.
            if (!string.IsNullOrWhiteSpace(request.Name))
                squad.SetName(request.Name);

            if (request.Description != null)
                squad.SetDescription(request.Description);

            if (request.IsActive.HasValue)
                squad.SetIsActive(request.IsActive.Value);

            _squadRepository.Update(squad);

            var existingLocations = (await _squadLocationRepository.FindAsync(l => l.SquadId == id)).ToList();

            // Upsert and track requested IDs
            foreach (var locDto in request.Locations)
            {
                // An Id that matches none of this squad's stored locations is skipped: it is
                // neither added nor reported.
                if (locDto.Id.HasValue)
                {
                    var existing = existingLocations.FirstOrDefault(x => x.Id == locDto.Id.Value);
                    if (existing != null)
                    {
                        existing.SetOrganizationId(locDto.OrganizationId);
                        existing.SetBranchName(locDto.BranchName);
                        _squadLocationRepository.Update(existing);
                    }
                }
                else
                {
                    var newLoc = new SquadLocation(id, locDto.OrganizationId, locDto.BranchName);
                    await _squadLocationRepository.AddAsync(newLoc);
                }
            }

            // Stored locations whose ids are absent from the request are deleted, and null ids in
            // the set never match a stored one. For example, with stored A and B and a request
            // holding A plus one entry without an Id, A is updated, a new row is added and B is
            // removed. An empty list removes every location.
            var requestIds = request.Locations.Select(l => l.Id).ToHashSet();
            var toRemove = existingLocations.Where(l => !requestIds.Contains(l.Id)).ToList();
            if (toRemove.Count > 0)
                _squadLocationRepository.RemoveRange(toRemove);

            await _unitOfWork.SaveChangesAsync();
            return squad.ToSquadDto();
        }

        public async Task DeleteSquadAsync(Guid id)
        {
            // Locations and user assignments are staged for removal before the squad itself, and
            // all of them are committed by a single save.
            var squad = await _squadRepository.GetByIdAsync(id);
            if (squad == null)
                throw new ArgumentException("Squad not found");

            var locations = (await _squadLocationRepository.FindAsync(l => l.SquadId == id)).ToList();
            if (locations.Count > 0)
            {
                _squadLocationRepository.RemoveRange(locations);
            }

            var users = (await _squadUserRepository.FindAsync(su => su.SquadId == id)).ToList();
            if (users.Count > 0)
            {
                _squadUserRepository.RemoveRange(users);
            }

            _squadRepository.Remove(squad);
            await _unitOfWork.SaveChangesAsync();
        }

        public async Task<IEnumerable<SquadUserDto>> GetSquadUsersAsync(Guid squadId)
        {
            return (await _squadUserRepository.FindWithIncludesAsync(sm => sm.SquadId == squadId, sm => sm.User)).Select(s => s.ToSquadUserDto());
        }

        public async Task AssignUsersToSquadAsync(Guid squadId, List<AssignUsersToSquadDto> request, Guid assignedBy)
        {
            var squad = await _squadRepository.GetByIdAsync(squadId);
            // A squad with DeletedAt set counts as missing.
            if (squad == null || squad.DeletedAt != null)
                throw new ArgumentException("Squad not found");

            // Duplicate user ids are collapsed, so each user is looked up and inserted only once.
            var userIds = request.Select(x => x.UserId).Distinct().ToList();

            // Validate all users exist
            foreach (var userId in userIds)
            {
                // Each id needs one UserManager lookup, and the first unknown user throws before
                // anything is staged.
                if (await _userManager.FindByIdAsync(userId.ToString()) == null)
                    throw new ArgumentException($"User {userId} not found");
            }

            // Filter already assigned users
            var alreadyAssignedUserIds = (await _squadUserRepository
                .FindAsync(sm =>
                    sm.SquadId == squadId
                    && userIds.Contains(sm.UserId)))
                .Select(x => x.UserId)
                .ToHashSet();

            // Users who are already assigned are skipped rather than rejected; the call fails only
            // when every requested user is already in the squad.
            var newUserIds = userIds
                .Where(id => !alreadyAssignedUserIds.Contains(id))
                .ToList();

            if (!newUserIds.Any())
                throw new InvalidOperationException("All users are already assigned to this squad");

            var squadUsers = newUserIds.Select(userId =>
            {
                // For a duplicated id, the first request entry decides IsLeader. For example, [U1
                // leader, U1 not leader, U2] with U2 already assigned adds only U1, as leader.
                var isLeader = request.First(x => x.UserId == userId).IsLeader;
                var squadUser = new SquadUser(squadId, userId, isLeader);
                squadUser.SetAssignedBy(assignedBy);
                return squadUser;
            }).ToList();

            await _squadUserRepository.AddRangeAsync(squadUsers);
            await _unitOfWork.SaveChangesAsync();
        }

        public async Task RemoveUserFromSquadAsync(Guid squadId, Guid userId)
        {
            // Only the first matching assignment is removed.
            var squadUser = await _squadUserRepository.FirstOrDefaultAsync(sm => sm.SquadId == squadId && sm.UserId == userId);

            if (squadUser == null)
                throw new ArgumentException("Squad user assignment not found");

            _squadUserRepository.Remove(squadUser);
            await _unitOfWork.SaveChangesAsync();
        }

        public async Task<Guid?> GetUserSquadAsync(Guid userId)
        {
            // Returns the squad of the first assignment found, or null when the user has none; if
            // there are several assignments, the repository's order decides which one is returned.
            var squadUser = await _squadUserRepository.FirstOrDefaultAsync(sm => sm.UserId == userId);
            return squadUser?.SquadId;
        }

        public async Task<IEnumerable<SquadLocationDetailDto>> GetSquadLocationsAsync(Guid squadId, string? organizationCode = null)
        {
            // A null organizationCode matches every location; otherwise the codes are compared
            // lower-cased.
            var locations = (await _squadLocationRepository.FindWithIncludesAsync(l =>
                l.SquadId == squadId
                && (organizationCode == null || l.Organization!.Code.ToLower() == organizationCode.ToLower()),
                i => i.Organization!)).Select(l => l.ToSquadLocationDetailDto());

            // One entry per organization
            var grouped = locations.DistinctBy(l => l.OrganizationId);

            // DistinctBy keeps the first location seen for each OrganizationId, and the sequence
            // is evaluated lazily when the caller enumerates it.
            return grouped;
        }

        public async Task<IEnumerable<SquadLocationDto>> GetSquadLocationBranchesAsync(
            Guid squadId,
            int organizationId,
            string? branchName = null)
        {
            // branchName filters by case-insensitive substring, so "north" matches "North Gate";
            // null returns every branch of that organization within the squad.
            var locations = await _squadLocationRepository.FindWithIncludesAsync(
                l => l.SquadId == squadId
                     && l.OrganizationId == organizationId
                     && (branchName == null || l.BranchName.ToLower().Contains(branchName.ToLower()))
                , i => i.Organization!, i => i.Squad!);

            return locations.Select(l => l.ToSquadLocationDto());
        }
    }
}
