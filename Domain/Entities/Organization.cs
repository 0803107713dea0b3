/*
 * An organization with a code, a name, a free-text type and an active flag. CreatedAt is taken in
 * UTC at construction, and no method changes it.
 */
namespace MembershipPortal.Domain.Entities;

public class Organization
{
    public Organization(string code, string name, string type, bool isActive)
    {
        Code = code;
        Name = name;
        Type = type;
        IsActive = isActive;
    }

    /// <summary>
    /// A new instance has Id 0. The API routes address organizations by this int.
    /// </summary>
    public int Id { get; private set; }
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string Type { get; private set; }
    public bool IsActive { get; private set; }
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;

    public void SetCode(string code) => Code = code;
    public void SetName(string name) => Name = name;
    public void SetType(string type) => Type = type;
    public void SetIsActive(bool isActive) => IsActive = isActive;
}
