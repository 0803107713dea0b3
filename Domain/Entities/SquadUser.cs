/*
 * Records a user's membership in a squad, with a leader flag, the UTC time of assignment and who
 * assigned them.
 */
using MembershipPortal.Domain.Entities.Auth;

namespace MembershipPortal.Domain.Entities;

public class SquadUser
{
    public SquadUser(Guid squadId, Guid userId, bool isLeader)
    {
        SquadId = squadId;
        UserId = userId;
        IsLeader = isLeader;
    }

    public Guid Id { get; private set; } = Guid.NewGuid();
    public Guid SquadId { get; private set; }
    public Guid UserId { get; private set; }
    public ApplicationUser User { get; private set; } = null!;
    public bool IsLeader { get; private set; }
    /// <summary>
    /// Set in UTC at construction; no shown member changes it afterwards.
    /// </summary>
    public DateTime AssignedAt { get; private set; } = DateTime.UtcNow;
    /// <summary>
    /// Stays null until SetAssignedBy is called.
    /// </summary>
    public Guid? AssignedById { get; private set; }

    public void SetAssignedBy(Guid assignedById) => AssignedById = assignedById;
}
