/*
 * The two kinds of communication address, fixed at 0 and 1.
 */
namespace MembershipPortal.Shared.Enums;

public enum CommunicationAddressType
{
    Residence = 0,
    Office = 1
}
