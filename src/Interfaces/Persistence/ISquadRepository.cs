/*
 * Adds to the Guid-keyed squad repository a nullable lookup of one squad with its details.
 */
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Interfaces.Persistence;

public interface ISquadRepository : IRepository<Squad, Guid>
{
    Task<Squad?> GetSquadWithDetailsAsync(Guid id);
}
