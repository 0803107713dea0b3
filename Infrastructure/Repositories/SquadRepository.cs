using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace MembershipPortal.Infrastructure.Repositories;

public class SquadRepository(ApplicationDbContext context) : Repository<Squad, Guid>(context), ISquadRepository
{
    /// <summary>
    /// Soft-deleted squads are filtered out, so their ids return null. The result is tracked.
    /// </summary>
    public Task<Squad?> GetSquadWithDetailsAsync(Guid id) => DbSet
        .Include(s => s.SquadUsers).ThenInclude(u => u.User)
        .Include(s => s.SquadLocations)
        .FirstOrDefaultAsync(s => s.Id == id);
}
