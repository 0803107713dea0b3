/*
 * Member states; filters accept either the names or 0 and 1.
 */
namespace MembershipPortal.Shared.Enums;

public enum MemberStatus
{
    Inactive = 0,
    Active = 1
}
