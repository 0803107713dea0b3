/*
 * The Identity user-role join, extended with navigations to its user and role.
 */
using Microsoft.AspNetCore.Identity;

namespace MembershipPortal.Domain.Entities.Auth;

public class ApplicationUserRole : IdentityUserRole<Guid>
{
    public ApplicationUser User { get; set; } = null!;
    public ApplicationRole Role { get; set; } = null!;
}
