using Microsoft.AspNetCore.Identity;

namespace MembershipPortal.Domain.Entities.Auth;

/// <summary>
/// A change of name or description renews the concurrency stamp, so a caller holding the old stamp
/// is refused.
/// </summary>
public class ApplicationRole : IdentityRole<Guid>
{
    private ApplicationRole() { }

    public ApplicationRole(string name, string description)
    {
        Id = Guid.NewGuid();
        SetName(name);
        SetDescription(description);
    }

    public string? Description { get; private set; }

    public void SetName(string name)
    {
        Name = name;
        NormalizedName = name.ToUpperInvariant();
        ConcurrencyStamp = Guid.NewGuid().ToString();
    }

    public void SetDescription(string? description)
    {
        Description = description;
        ConcurrencyStamp = Guid.NewGuid().ToString();
    }
}
