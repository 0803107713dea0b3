/*
 * Maps an ApplicationPermission entity to its DTO by passing Id, Name and Description, in that
 * order, to the DTO constructor; no other data is read.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities.Auth;

namespace MembershipPortal.Application.Extensions
{
    public static class ApplicationPermissionExtensions
    {
        public static ApplicationPermissionDto ToDto(this ApplicationPermission applicationPermission)
        {
            return new ApplicationPermissionDto(applicationPermission.Id,
                applicationPermission.Name, applicationPermission.Description);
        }
    }
}
