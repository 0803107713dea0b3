/*
 * Links a role to a permission by their ids, with its own generated Guid id. Permission is a
 * navigation that starts null despite its non-null type.
 */
namespace MembershipPortal.Domain.Entities.Auth;

public class ApplicationRolePermission
{
    public ApplicationRolePermission(Guid roleId, Guid permissionId)
    {
        RoleId = roleId;
        PermissionId = permissionId;
    }

    public Guid Id { get; private set; } = Guid.NewGuid();
    public Guid RoleId { get; private set; }
    public Guid PermissionId { get; private set; }
    public ApplicationPermission Permission { get; private set; } = null!;
}
