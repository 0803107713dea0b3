/*
 * Links a squad to one organization under a branch name. Members reference a location rather than
 * a squad, so squad filters elsewhere go through SquadLocation.SquadId.
 */
namespace MembershipPortal.Domain.Entities;

public class SquadLocation
{
    public SquadLocation(Guid squadId, int organizationId, string branchName)
    {
        SquadId = squadId;
        OrganizationId = organizationId;
        BranchName = branchName;
    }

    /// <summary>
    /// The Id is generated when the object is constructed, so it is known before the row is saved.
    /// </summary>
    public Guid Id { get; private set; } = Guid.NewGuid();
    public Guid SquadId { get; private set; }
    public Squad Squad { get; private set; } = null!;
    public int OrganizationId { get; private set; }
    public Organization Organization { get; private set; } = null!;
    public string BranchName { get; private set; }

    public void SetOrganizationId(int organizationId) => OrganizationId = organizationId;
    public void SetBranchName(string branchName) => BranchName = branchName;
}
