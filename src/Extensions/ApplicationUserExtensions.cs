/*
 * Maps ApplicationUser entities to DTOs that carry the identity, confirmation, two-factor and
 * lockout fields plus Name. A null UserName becomes an empty string, while the other nullable
 * fields pass through as they are.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities.Auth;
using System.Runtime;

namespace MembershipPortal.Application.Extensions
{
    public static class ApplicationUserExtensions
    {
        public static ApplicationUserDto ToDto(this ApplicationUser applicationUser)
        {
            return new ApplicationUserDto(applicationUser.Id,
                applicationUser.UserName ?? string.Empty, applicationUser.Email, applicationUser.EmailConfirmed, applicationUser.PhoneNumber,
                applicationUser.PhoneNumberConfirmed, applicationUser.TwoFactorEnabled, applicationUser.LockoutEnabled, applicationUser.LockoutEnd,
                applicationUser.AccessFailedCount, applicationUser.Name);
        }

        /// <summary>
        /// Builds on ToDto for the user part, so both DTO shapes always carry the same user fields;
        /// the roles list is attached unchanged.
        /// </summary>
        public static ApplicationUserWithRolesDto ToUserWithRolesDto(this ApplicationUser applicationUser, List<ApplicationRoleDto> roles)
        {
            return new ApplicationUserWithRolesDto(applicationUser.ToDto(), roles);
        }
    }
}
