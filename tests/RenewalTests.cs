/*
 * Integration tests for membership renewals: creating, listing, reading and updating them,
 * approving or rejecting their payments, and deleting them. Each test creates its own member with
 * a fresh membership type and squad from CreateMemberSetupAsync. It then builds renewals with
 * NewRenewal and checks both the renewal endpoints and the member and payment records they change.
 */
using System.Net;
using System.Net.Http.Json;
using MembershipPortal.Api;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Tests;

public class RenewalTests(ApiFactory factory) : ApiTest(factory)
{
    /// <summary>
    /// Renews from the member's current expiry to one year later with a payment of 400. The member
    /// must have an ExpiryDate, since reading Value on a null date throws.
    /// </summary>
    private static CreateMembershipRenewalDto NewRenewal(MemberDetailDto member, int? membershipTypeId = null) =>
        new(member.Id, membershipTypeId, new DateTime(2099, 3, 1), member.ExpiryDate!.Value, member.ExpiryDate.Value.AddYears(1), Payment(400m));

    /// <summary>
    /// The squad is returned too, so tests can filter renewals by a squad that holds only this
    /// member.
    /// </summary>
    private static async Task<(MemberDetailDto Member, SquadDetailDto Squad)> CreateMemberAsync(HttpClient admin)
    {
        var (type, squad) = await CreateMemberSetupAsync(admin);
        return (await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, Unique("Renewing "))), squad);
    }

    [Fact]
    public async Task Renewals_are_created_listed_read_and_updated()
    {
        var admin = await AdminAsync();
        var (member, squad) = await CreateMemberAsync(admin);
        var newType = await CreateMembershipTypeAsync(admin);

        var created = await PostAsync<MembershipRenewalDto>(admin, "/api/renewals", NewRenewal(member, newType.Id));
        Assert.Equal((member.MemberNo, squad.Code, member.FullName, newType.Id), (created.MemberNo, created.SquadCode, created.MemberName, created.MembershipTypeId));
        Assert.Equal((PaymentStatus.Pending, 400m), (created.PaymentTransaction!.Status, created.PaymentTransaction.Amount));
        // A second renewal for the same member is refused while the first still stands, even with
        // a different previous expiry.
        var again = await admin.PostAsJsonAsync("/api/renewals", NewRenewal(member) with { PreviousExpiryDate = new DateTime(2099, 1, 1) });
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);

        // Because the squad is new, the squad filter returns exactly this renewal in both the full
        // list and the pending list.
        Assert.Equal([created.Id], (await GetAsync<PagedResult<MembershipRenewalDto>>(admin, $"/api/renewals?squadId={squad.Id}")).Items.Select(r => r.Id));
        Assert.Equal([created.Id], (await GetAsync<PagedResult<MembershipRenewalDto>>(admin, $"/api/renewals/pending?squadId={squad.Id}")).Items.Select(r => r.Id));
        Assert.Equal(created.NewExpiryDate, (await GetAsync<MembershipRenewalDto>(admin, $"/api/renewals/{created.Id}")).NewExpiryDate);

        var otherPayment = (await PostAsync<MembershipRenewalDto>(admin, "/api/renewals", NewRenewal((await CreateMemberAsync(admin)).Member))).PaymentTransaction!;
        // An update that points at another renewal's payment answers 400 and leaves that payment's
        // amount at 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync($"/api/renewals/{created.Id}", new UpdateMembershipRenewalDto(null, null,
            new UpdatePaymentTransactionDto(otherPayment.Id, 1m, "Card", null, "", "")))).StatusCode);
        Assert.Equal(400m, (await GetAsync<PaymentTransactionDetailDto>(admin, $"/api/payments/{otherPayment.Id}")).Amount);

        // The payment is updated in place: its id stays the same while the amount and the new
        // expiry take the new values.
        var updated = await PutAsync<MembershipRenewalDto>(admin, $"/api/renewals/{created.Id}", new UpdateMembershipRenewalDto(null,
            new DateTime(2100, 6, 30), new UpdatePaymentTransactionDto(created.PaymentTransaction.Id, 650m, "Card", null, "REF-9", "")));
        Assert.Equal((new DateTime(2100, 6, 30), 650m, created.PaymentTransaction.Id),
            (updated.NewExpiryDate, updated.PaymentTransaction!.Amount, updated.PaymentTransaction.Id));
    }

    [Fact]
    public async Task Approval_moves_the_expiry_and_rejection_frees_the_year()
    {
        var admin = await AdminAsync();
        var (member, _) = await CreateMemberAsync(admin);
        var renewal = await PostAsync<MembershipRenewalDto>(admin, "/api/renewals", NewRenewal(member));
        var url = $"/api/renewals/{renewal.Id}";
        Assert.Equal(RenewalStatus.RenewalPending, (await GetAsync<MemberDetailDto>(admin, $"/api/members/{member.Id}")).RenewalStatus);

        // Approval must name this renewal's own payment, so an unknown payment id answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync(url + "/approve", new ApproveRequest(Guid.NewGuid()))).StatusCode);
        var approved = await PostAsync<MembershipRenewalDto>(admin, url + "/approve", new ApproveRequest(renewal.PaymentTransaction!.Id));
        Assert.Equal(PaymentStatus.Approved, approved.PaymentTransaction!.Status);
        // Approval moves the member's expiry to the renewal's NewExpiryDate and sets the status to
        // Active. Once a renewal is approved, neither a second approval nor an update is accepted.
        var renewed = await GetAsync<MemberDetailDto>(admin, $"/api/members/{member.Id}");
        Assert.Equal((renewal.NewExpiryDate, RenewalStatus.Active), (renewed.ExpiryDate!.Value, renewed.RenewalStatus));
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync(url + "/approve", new ApproveRequest(renewal.PaymentTransaction.Id))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync(url, new UpdateMembershipRenewalDto(null, null))).StatusCode);

        var (other, _) = await CreateMemberAsync(admin);
        var rejected = await PostAsync<MembershipRenewalDto>(admin, "/api/renewals", NewRenewal(other));
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync($"/api/renewals/{rejected.Id}/reject",
            new RejectRequest(rejected.PaymentTransaction!.Id, "Wrong amount"))).StatusCode);
        // Rejection removes the renewal but keeps its payment, marked Rejected. The member can
        // then be renewed again with the same request.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/renewals/{rejected.Id}")).StatusCode);
        Assert.Equal(PaymentStatus.Rejected, (await GetAsync<PaymentTransactionDetailDto>(admin, $"/api/payments/{rejected.PaymentTransaction.Id}")).Status);
        Assert.Equal(HttpStatusCode.Created, (await admin.PostAsJsonAsync("/api/renewals", NewRenewal(other))).StatusCode);
    }

    [Fact]
    public async Task Deleting_a_renewal_deletes_its_payment()
    {
        var admin = await AdminAsync();
        var (member, _) = await CreateMemberAsync(admin);
        var renewal = await PostAsync<MembershipRenewalDto>(admin, "/api/renewals", NewRenewal(member));

        // Deleting the renewal also removes its payment, and a second delete finds nothing and
        // answers 404.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/renewals/{renewal.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/renewals/{renewal.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/payments/{renewal.PaymentTransaction!.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/renewals/{renewal.Id}")).StatusCode);
    }
}
