/*
 * Exercises members end to end over the API as the configured admin. It covers creation with and
 * without a registration payment, list filters, partial update and delete, approval and rejection
 * of registration payments, mailing labels, and the separate payment endpoints. Each test builds
 * its own type and squad and filters lists by that squad, because the database is shared across
 * tests. AdminName is the name the API records in ProcessedBy, ApprovedBy and UpdatedBy.
 */
using System.Net;
using System.Net.Http.Json;
using MembershipPortal.Api;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Tests;

public class MemberTests(ApiFactory factory) : ApiTest(factory)
{
    private string AdminName => Configuration["AdminUser:Name"]!;

    [Fact]
    public async Task Members_are_created_listed_updated_and_deleted()
    {
        var admin = await AdminAsync();
        var (type, squad) = await CreateMemberSetupAsync(admin);
        // With no MemberNo and no payment, the API assigns a numeric member number.
        var numbered = await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Numbered"));
        var inactive = await PostAsync<MemberDetailDto>(admin, "/api/members",
            NewMember(type, squad, "Inactive", Payment()) with { MemberNo = Unique("M-"), Status = MemberStatus.Inactive });
        var lifetime = await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Lifetime", Payment()) with { ExpiryDate = null });

        Assert.True(int.TryParse(numbered.MemberNo, out _));
        var payment = inactive.PaymentTransactions.Single();
        // The registration payment starts Pending, processed by the admin, with no RenewalId.
        Assert.Equal((PaymentStatus.Pending, AdminName, null), (payment.Status, payment.ProcessedBy, payment.RenewalId));

        var list = $"/api/members?squadId={squad.Id}";
        // There are three members in this squad. Only the inactive one matches status Inactive,
        // and its pending registration payment is shown on the list row.
        Assert.Equal(3, (await GetAsync<PagedResult<MemberDto>>(admin, list)).TotalCount);
        var byStatus = (await GetAsync<PagedResult<MemberDto>>(admin, list + "&status=Inactive")).Items.Single();
        Assert.Equal((inactive.Id, payment.Id), (byStatus.Id, byStatus.PendingPaymentTransaction!.Id));
        // The lifetime member, created with no expiry, is the only one matching renewalStatus 3. A
        // comma list such as 0,3 matches either value, and when status is added both filters must
        // hold, which leaves two members.
        Assert.Equal([lifetime.Id], (await GetAsync<PagedResult<MemberDto>>(admin, list + "&renewalStatus=3")).Items.Select(m => m.Id));
        Assert.Equal(2, (await GetAsync<PagedResult<MemberDto>>(admin, list + "&status=1&renewalStatus=0,3")).TotalCount);

        // A blank MobileNo and null fields keep their stored values while ExpiryDate and Remarks
        // change, so the mobile number stays as it was created.
        var updated = await PutAsync<MemberDetailDto>(admin, $"/api/members/{numbered.Id}", new UpdateMemberDto("Renamed", null, null, null, "",
            null, null, null, null, null, null, null, null, null, null, new DateTime(2030, 3, 31), null, "Moved", CommunicationAddressType.Office));
        Assert.Equal(("Renamed", numbered.MobileNo, new DateTime(2030, 3, 31), "Moved", AdminName),
            (updated.FullName, updated.MobileNo, updated.ExpiryDate, updated.Remarks, updated.UpdatedBy));

        // After a delete the member reads as 404 and drops out of the count.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/members/{numbered.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/members/{numbered.Id}")).StatusCode);
        Assert.Equal(2, (await GetAsync<PagedResult<MemberDto>>(admin, list)).TotalCount);
    }

    [Fact]
    public async Task Registration_payment_is_approved_or_rejected_only_while_pending_and_for_its_member()
    {
        var admin = await AdminAsync();
        var (type, squad) = await CreateMemberSetupAsync(admin);
        var first = await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "First", Payment()));
        var second = await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Second", Payment()));
        var firstPayment = first.PaymentTransactions.Single().Id;
        var secondPayment = second.PaymentTransactions.Single().Id;

        // Approving through the member endpoint marks the payment Approved and, as the payment
        // detail shows, gives it a numeric receipt number and a receipt date.
        var approved = await PostAsync<MemberDetailDto>(admin, $"/api/members/{first.Id}/approve", new ApproveRequest(firstPayment));
        Assert.Equal((PaymentStatus.Approved, AdminName), (approved.PaymentTransactions[0].Status, approved.PaymentTransactions[0].ApprovedBy));
        var detail = await GetAsync<PaymentTransactionDetailDto>(admin, $"/api/payments/{firstPayment}");
        Assert.True(int.TryParse(detail.ReceiptNo, out _));
        Assert.NotNull(detail.ReceiptDate);

        // A second approval is refused because the payment is no longer pending.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync($"/api/members/{first.Id}/approve", new ApproveRequest(firstPayment))).StatusCode);
        // The second member's payment is refused under the first member's URL.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync($"/api/members/{first.Id}/approve", new ApproveRequest(secondPayment))).StatusCode);
        var renewal = await PostAsync<MembershipRenewalDto>(admin, "/api/renewals", new CreateMembershipRenewalDto(first.Id, null,
            new DateTime(2027, 3, 1), new DateTime(2027, 3, 31), new DateTime(2028, 3, 31), Payment()));
        // A renewal payment of the right member is still refused by the member reject endpoint,
        // because it is not the registration payment.
        var renewalPayment = new RejectRequest(renewal.PaymentTransaction!.Id, "Not a registration");
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync($"/api/members/{first.Id}/reject", renewalPayment)).StatusCode);

        var rejected = await PostAsync<MemberDetailDto>(admin, $"/api/members/{second.Id}/reject", new RejectRequest(secondPayment, "Cheque bounced"));
        Assert.Equal((PaymentStatus.Rejected, "Cheque bounced"), (rejected.PaymentTransactions[0].Status, rejected.PaymentTransactions[0].RejectionReason));
    }

    [Fact]
    public async Task Labels_list_active_current_members_with_their_chosen_address_and_period()
    {
        var admin = await AdminAsync();
        var (type, squad) = await CreateMemberSetupAsync(admin);
        // L1 chooses its office address, L2 has no expiry, L3 is inactive and L4 expired in 2020,
        // so only the first two should get labels.
        var office = await PostAsync<MemberDetailDto>(admin, "/api/members",
            NewMember(type, squad, "Office") with { MemberNo = "L1", AddressType = CommunicationAddressType.Office });
        var lifetime = await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Lifetime") with { MemberNo = "L2", ExpiryDate = null });
        await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Inactive") with { MemberNo = "L3", Status = MemberStatus.Inactive });
        await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad, "Expired") with { MemberNo = "L4", ExpiryDate = new DateTime(2020, 3, 31) });

        var labels = (await GetAsync<PagedResult<MemberLabelPrintingDto>>(admin, $"/api/members/labels?squadId={squad.Id}")).Items;

        // The expiry 2099-03-31 gives PeriodTo March 2099 and PeriodFrom April 2098, eleven months
        // earlier. A lifetime member gets empty period strings and its residence address.
        Assert.Equal([
            new MemberLabelPrintingDto("L1", "Office", "Office Road", "560001", type.DisplayName, "April 2098", "March 2099"),
            new MemberLabelPrintingDto("L2", "Lifetime", "Home Street", "560002", type.DisplayName, "", "")
        ], labels);
        Assert.Equal((RenewalStatus.Active, RenewalStatus.Lifetime), (office.RenewalStatus, lifetime.RenewalStatus));
    }

    [Fact]
    public async Task Payments_are_created_updated_approved_rejected_and_deleted()
    {
        var admin = await AdminAsync();
        var (type, squad) = await CreateMemberSetupAsync(admin);
        var member = await PostAsync<MemberDetailDto>(admin, "/api/members", NewMember(type, squad));
        var url = $"/api/members/{member.Id}/payments";

        // A payment added on its own starts Pending, with no receipt number or date until it is
        // approved.
        var created = await PostAsync<PaymentTransactionDto>(admin, url, Payment(300m));
        var pending = await GetAsync<PaymentTransactionDetailDto>(admin, $"/api/payments/{created.Id}");
        Assert.Equal((PaymentStatus.Pending, 300m, null, null), (pending.Status, pending.Amount, pending.ReceiptNo, pending.ReceiptDate));

        // The update replaces the amount, the method and the cheque number, as the next assertion
        // checks.
        var updated = await PutAsync<PaymentTransactionDto>(admin, $"/api/payments/{created.Id}",
            new UpdatePaymentTransactionDto(created.Id, 750m, "Cheque", new DateTime(2026, 1, 5), "REF-2", "CTS-9"));
        Assert.Equal((750m, "Cheque", "CTS-9"), (updated.Amount, updated.PaymentMethod, updated.CtsChequeNo));
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync($"/api/payments/{created.Id}/approve", null)).StatusCode);
        var approved = await GetAsync<PaymentTransactionDetailDto>(admin, $"/api/payments/{created.Id}");
        Assert.Equal((PaymentStatus.Approved, AdminName), (approved.Status, approved.ApprovedBy));
        Assert.NotNull(approved.ReceiptNo);

        var other = await PostAsync<PaymentTransactionDto>(admin, url, Payment(100m));
        // A reason made only of whitespace is refused with 400; a real reason rejects the payment
        // and is stored.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync($"/api/payments/{other.Id}/reject", new RejectPaymentRequest(" "))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync($"/api/payments/{other.Id}/reject", new RejectPaymentRequest("Bounced"))).StatusCode);
        Assert.Equal("Bounced", (await GetAsync<PaymentTransactionDetailDto>(admin, $"/api/payments/{other.Id}")).RejectionReason);

        // A rejected payment can still be deleted, after which it reads as 404.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/payments/{other.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/payments/{other.Id}")).StatusCode);
    }
}
