/*
 * Turns ApplicationRole entities into DTOs, either alone or with a permission list supplied by the
 * caller. Name, NormalizedName and ConcurrencyStamp are passed with the null-forgiving operator,
 * so a null value reaches the DTO unchanged.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities.Auth;
using System.Runtime;

namespace MembershipPortal.Application.Extensions
{
    public static class ApplicationRoleExtensions
    {
        public static ApplicationRoleDto ToDto(this ApplicationRole applicationRole)
        {
            return new ApplicationRoleDto(applicationRole.Id,
                applicationRole.Name!, applicationRole.NormalizedName!, applicationRole.Description, applicationRole.ConcurrencyStamp!);
        }

        /// <summary>
        /// The permission list is attached as given; this overload neither loads nor filters it.
        /// </summary>
        public static ApplicationRoleWithPermissionDto ToDto(this ApplicationRole applicationRole, List<RolesPermissionDto> permissions)
        {
            return new ApplicationRoleWithPermissionDto(applicationRole.Id,
                applicationRole.Name!, applicationRole.NormalizedName!, applicationRole.Description, applicationRole.ConcurrencyStamp!, permissions);
        }
    }
}
