/*
 * Maps a renewal to its DTO, reading member details through Member and the squad code through
 * Member.SquadLocation.Squad, so all of these must be loaded.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class MembershipRenewalExtensions
{
    /// <summary>
    /// The ! only silences the nullable warning; a null PaymentTransaction still fails inside its
    /// ToDto.
    /// </summary>
    public static MembershipRenewalDto ToDto(this MembershipRenewal membershipRenewal) => new(
        membershipRenewal.Id,
        membershipRenewal.MemberId,
        membershipRenewal.Member.MembershipTypeId,
        membershipRenewal.Member.MemberNo,
        membershipRenewal.Member.SquadLocation.Squad.Code,
        membershipRenewal.Member.FullName,
        membershipRenewal.RenewalDate,
        membershipRenewal.PreviousExpiryDate,
        membershipRenewal.NewExpiryDate,
        membershipRenewal.PaymentTransaction!.ToDto()
    );
}
