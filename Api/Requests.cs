namespace MembershipPortal.Api;

/// <summary>
/// Bodies of the approve and reject routes.
/// </summary>
public record ApproveRequest(Guid PaymentTransactionId);

public record RejectRequest(Guid PaymentTransactionId, string? Reason);

public record RejectPaymentRequest(string Reason);
