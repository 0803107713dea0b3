/*
 * A named permission with a description and a Guid id generated at construction. No method changes
 * the name or description afterwards.
 */
namespace MembershipPortal.Domain.Entities.Auth;

public class ApplicationPermission
{
    public ApplicationPermission(string name, string description)
    {
        Name = name;
        Description = description;
    }

    public Guid Id { get; private set; } = Guid.NewGuid();
    public string Name { get; private set; }
    public string Description { get; private set; }
}
