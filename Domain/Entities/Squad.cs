/*
 * A squad with a code, a name, a description, an active flag and its creator, plus its user and
 * location lists. Code has no setter method, so it keeps its constructor value.
 */
namespace MembershipPortal.Domain.Entities;

public class Squad
{
    public Squad(string code, string name, bool isActive)
    {
        Code = code;
        Name = name;
        IsActive = isActive;
    }

    public Guid Id { get; private set; } = Guid.NewGuid();
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; } = string.Empty;
    public bool IsActive { get; private set; }
    public Guid? CreatedById { get; private set; }
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;
    public DateTime? DeletedAt { get; private set; }
    /// <summary>
    /// Both lists start empty and have public setters, so they can be replaced as a whole rather
    /// than only added to.
    /// </summary>
    public List<SquadUser> SquadUsers { get; set; } = [];
    public List<SquadLocation> SquadLocations { get; set; } = [];

    public void SetName(string name) => Name = name;
    public void SetDescription(string description) => Description = description;
    public void SetIsActive(bool isActive) => IsActive = isActive;
    public void SetCreatedBy(Guid createdById) => CreatedById = createdById;
}
