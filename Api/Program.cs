/*
 * Builds and runs the web API. It registers services, configures JWT bearer authentication and one
 * authorization policy per permission name, and initializes the database. It then maps the minimal
 * API routes under /api. A request passes the exception-to-status middleware, then authentication
 * (which runs the permission claims transformation), then authorization, and only then reaches its
 * handler. Each resource group requires the policy named after its permission. Handlers delegate
 * to a service and shape its result with the HttpExtensions helpers.
 */
using System.Security.Claims;
using System.Text;
using MembershipPortal.Api;
using MembershipPortal.Application;
using MembershipPortal.Application.Auth;
using MembershipPortal.Application.Auth.Settings;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Auth;
using MembershipPortal.Application.Mail.Settings;
using MembershipPortal.Infrastructure;
using MembershipPortal.Infrastructure.Persistence;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using static MembershipPortal.Api.HttpExtensions;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddApplicationServices();
builder.Services.AddInfrastructure(builder.Configuration);
// These bind the JwtSettings and SmtpSettings sections for options consumers. The JWT section is
// also read directly below, because the bearer options close over its values at registration.
builder.Services.Configure<JwtSettings>(builder.Configuration.GetSection("JwtSettings"));
builder.Services.Configure<SmtpSettings>(builder.Configuration.GetSection("SmtpSettings"));
builder.Services.AddHttpContextAccessor();
// Registered as scoped so each request gets its own IUserPermissionService. Authentication runs
// this transformation after each successful authentication.
builder.Services.AddScoped<IClaimsTransformation, PermissionClaimsTransformation>();

var jwtSettings = builder.Configuration.GetSection("JwtSettings").Get<JwtSettings>()!;
// Tokens are checked against the configured issuer, the configured audience, and a symmetric key
// built from the UTF-8 bytes of Key. Lifetime and the other checks keep the library defaults.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = jwtSettings.Issuer,
        ValidAudience = jwtSettings.Audience,
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtSettings.Key))
    });
builder.Services.AddAuthorization(options =>
{
    // Every permission name becomes a policy of the same name that requires a permission claim
    // with that value. The names passed to RequireAuthorization below must be among
    // PermissionNames, or authorization finds no policy.
    foreach (var permission in DatabaseInitializer.PermissionNames)
        options.AddPolicy(permission, policy => policy.RequireClaim(UserPermissionService.PermissionClaimType, permission));
});

var app = builder.Build();
// This is awaited before app.Run, so initialization finishes before the server accepts requests.
await app.Services.InitializeDatabaseAsync();

// Added first so it wraps authentication, authorization and every endpoint. Exceptions thrown by
// the service calls in the handlers below reach its catch.
app.UseExceptionStatusCodes();
// Authentication has to run before authorization, so that the policies see the transformed
// principal with its permission claims.
app.UseAuthentication();
app.UseAuthorization();

var api = app.MapGroup("/api");

var auth = api.MapGroup("/auth");
// A non-null login result gives 200 with that result. Null gives 401. The refresh route uses the
// same shape.
auth.MapPost("/login", async (LoginRequestDto dto, IAuthService service) =>
    await service.LoginAsync(dto.UserName, dto.Password) is { } result ? Results.Ok(result) : Results.Unauthorized());
auth.MapPost("/refresh", async (RefreshRequestDto dto, IAuthService service) =>
    await service.RefreshAsync(dto.RefreshToken) is { } result ? Results.Ok(result) : Results.Unauthorized());
// Returns 200 whenever the service call completes without throwing.
auth.MapPost("/forgot-password", async (SendPasswordResetDto dto, IAuthService service) =>
{
    await service.SendPasswordResetToken(dto);
    return Results.Ok();
});
// Reset-password succeeds with 200, or gives 400 with the Identity error descriptions.
auth.MapPost("/reset-password", async (ResetPasswordDto dto, IAuthService service) => (await service.ResetPassword(dto)).ToResult());
// Only logout, /me and change-password require a token in this group. Login, refresh and the two
// password-reset routes are anonymous.
auth.MapPost("/logout", async (IAuthService service) =>
{
    await service.LogoutAsync();
    return Results.Ok();
}).RequireAuthorization();
// The user id comes from the token's NameIdentifier claim. If the service finds no user, the route
// returns 404.
auth.MapGet("/me", async (ClaimsPrincipal user, IAuthService service) => OkOrNotFound(await service.GetCurrentUserAsync(user.UserId())))
    .RequireAuthorization();
auth.MapPost("/change-password", async (ChangePasswordDto dto, IAuthService service) => (await service.ChangePassword(dto)).ToResult())
    .RequireAuthorization();

// Every route in this group needs a permission claim whose value is Users.
var users = api.MapGroup("/users").RequireAuthorization("Users");
// Listing routes pass the whole query string through ToQueryParameters, so any key other than
// page, pageSize and columns reaches the service as a filter.
users.MapGet("/", async (HttpRequest request, IApplicationUserService service) => Results.Ok(await service.GetListAsync(request.ToQueryParameters())));
users.MapGet("/{id:guid}", async (Guid id, IApplicationUserService service) => OkOrNotFound(await service.GetUserWithRolesAsync(id)));
// id => id means the service returns the new id itself, so the response body and the last segment
// of the Location header are the same value.
users.MapPost("/", async (CreateApplicationUserDto dto, IApplicationUserService service) =>
    await Created("/api/users", service.CreateAsync(dto), id => id));
users.MapPut("/{id:guid}", async (Guid id, UpdateApplicationUserDto dto, IApplicationUserService service) => Results.Ok(await service.UpdateAsync(id, dto)));

// The permissions route sits outside the roles group but uses the same Roles policy.
api.MapGet("/permissions", async (IApplicationPermissionService service) => Results.Ok(await service.GetAllAsync())).RequireAuthorization("Roles");
var roles = api.MapGroup("/roles").RequireAuthorization("Roles");
roles.MapGet("/", async (IApplicationRoleService service) => Results.Ok(await service.GetAllAsync()));
// This route does not go through OkOrNotFound, so a null result is not turned into 404 here.
roles.MapGet("/{id:guid}", async (Guid id, IApplicationRoleService service) => Results.Ok(await service.GetAsync(id)));
roles.MapPost("/", async (CreateApplicationRoleDto dto, IApplicationRoleService service) =>
    await Created("/api/roles", service.CreateAsync(dto), id => id));
roles.MapPut("/{id:guid}", async (Guid id, UpdateApplicationRoleDto dto, IApplicationRoleService service) => Results.Ok(await service.UpdateAsync(id, dto)));
// Returns 204 once the service call completes. Service exceptions go to the exception middleware.
roles.MapDelete("/{id:guid}", async (Guid id, IApplicationRoleService service) =>
{
    await service.DeleteAsync(id);
    return Results.NoContent();
});

// Organizations use int ids, so their routes use the {id:int} constraint instead of {id:guid}.
var organizations = api.MapGroup("/organizations").RequireAuthorization("Organizations");
organizations.MapGet("/", async (HttpRequest request, IOrganizationService service) =>
    Results.Ok(await service.GetAllOrganizationsAsync(request.ToQueryParameters())));
organizations.MapGet("/{id:int}", async (int id, IOrganizationService service) => OkOrNotFound(await service.GetOrganizationByIdAsync(id)));
// c => c.Id takes the new organization's Id for the Location header, for example
// /api/organizations/7.
organizations.MapPost("/", async (CreateOrganizationDto dto, IOrganizationService service) =>
    await Created("/api/organizations", service.CreateOrganizationAsync(dto), c => c.Id));
organizations.MapPut("/{id:int}", async (int id, UpdateOrganizationDto dto, IOrganizationService service) =>
    Results.Ok(await service.UpdateOrganizationAsync(id, dto)));

// Membership types follow the organization routes exactly: int ids, list, get, create and update.
var membershipTypes = api.MapGroup("/membership-types").RequireAuthorization("MembershipTypes");
membershipTypes.MapGet("/", async (HttpRequest request, IMembershipTypeService service) =>
    Results.Ok(await service.GetAllMembershipTypesAsync(request.ToQueryParameters())));
membershipTypes.MapGet("/{id:int}", async (int id, IMembershipTypeService service) => OkOrNotFound(await service.GetMembershipTypeByIdAsync(id)));
membershipTypes.MapPost("/", async (CreateMembershipTypeDto dto, IMembershipTypeService service) =>
    await Created("/api/membership-types", service.CreateMembershipTypeAsync(dto), c => c.Id));
membershipTypes.MapPut("/{id:int}", async (int id, UpdateMembershipTypeDto dto, IMembershipTypeService service) =>
    Results.Ok(await service.UpdateMembershipTypeAsync(id, dto)));

// Squads use Guid ids and add routes for membership and locations under each squad.
var squads = api.MapGroup("/squads").RequireAuthorization("Squads");
squads.MapGet("/", async (HttpRequest request, ISquadService service) => Results.Ok(await service.GetSquadsAsync(request.ToQueryParameters())));
squads.MapGet("/{id:guid}", async (Guid id, ISquadService service) => OkOrNotFound(await service.GetSquadByIdAsync(id)));
// The creating user's id comes from the token, not from the body.
squads.MapPost("/", async (CreateSquadDto dto, ClaimsPrincipal user, ISquadService service) =>
    await Created("/api/squads", service.CreateSquadAsync(dto, user.UserId()), c => c.Id));
squads.MapPut("/{id:guid}", async (Guid id, UpdateSquadDto dto, ISquadService service) => Results.Ok(await service.UpdateSquadAsync(id, dto)));
squads.MapDelete("/{id:guid}", async (Guid id, ISquadService service) =>
{
    await service.DeleteSquadAsync(id);
    return Results.NoContent();
});
squads.MapGet("/{id:guid}/users", async (Guid id, ISquadService service) => Results.Ok(await service.GetSquadUsersAsync(id)));
// The body is a list, so one call can assign several users. The caller's id is passed along with
// them.
squads.MapPost("/{id:guid}/users", async (Guid id, List<AssignUsersToSquadDto> dto, ClaimsPrincipal user, ISquadService service) =>
{
    await service.AssignUsersToSquadAsync(id, dto, user.UserId());
    return Results.Ok();
});
// Removes one user from one squad and returns 204.
squads.MapDelete("/{id:guid}/users/{userId:guid}", async (Guid id, Guid userId, ISquadService service) =>
{
    await service.RemoveUserFromSquadAsync(id, userId);
    return Results.NoContent();
});
// "of-user" is not a GUID, so this path cannot match the /{id:guid} routes of this group.
squads.MapGet("/of-user/{userId:guid}", async (Guid userId, ISquadService service) => OkOrNotFound(await service.GetUserSquadAsync(userId)));
// organizationCode is an optional query-string value and arrives as null when it is absent.
squads.MapGet("/{id:guid}/locations", async (Guid id, string? organizationCode, ISquadService service) =>
    Results.Ok(await service.GetSquadLocationsAsync(id, organizationCode)));
// branchName is likewise an optional query-string value, while organizationId comes from the path.
squads.MapGet("/{id:guid}/locations/{organizationId:int}/branches", async (Guid id, int organizationId, string? branchName, ISquadService service) =>
    Results.Ok(await service.GetSquadLocationBranchesAsync(id, organizationId, branchName)));

var members = api.MapGroup("/members").RequireAuthorization("Members");
members.MapGet("/", async (HttpRequest request, IMemberService service) => Results.Ok(await service.GetAllMembersAsync(request.ToQueryParameters())));
// "labels" and "export" are not GUIDs, so these paths never reach /{id:guid}. Both accept the same
// query filters as the listing, and export also reads columns.
members.MapGet("/labels", async (HttpRequest request, IMemberService service) =>
    Results.Ok(await service.GetMembersForLabelPrintingAsync(request.ToQueryParameters())));
// The service's result is sent as a file download with the xlsx content type and the name
// members.xlsx.
members.MapGet("/export", async (HttpRequest request, IExcelService service) =>
    Results.File(await service.ExportMembersToExcelAsync(request.ToQueryParameters()),
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "members.xlsx"));
// IFormFile binds from a multipart form. DisableAntiforgery turns off the antiforgery check that
// form binding would otherwise require.
members.MapPost("/import", async (IFormFile file, ClaimsPrincipal user, IExcelService service) =>
{
    // await using disposes the upload stream after the import call finishes.
    await using var stream = file.OpenReadStream();
    return Results.Ok(await service.ImportMembersFromExcelAsync(stream, user.UserId()));
}).DisableAntiforgery();
members.MapGet("/{id:guid}", async (Guid id, IMemberService service) => OkOrNotFound(await service.GetMemberByIdAsync(id)));
members.MapPost("/", async (CreateMemberDto dto, ClaimsPrincipal user, IMemberService service) =>
    await Created("/api/members", service.CreateMemberAsync(dto, user.UserId()), c => c.Id));
members.MapPut("/{id:guid}", async (Guid id, UpdateMemberDto dto, ClaimsPrincipal user, IMemberService service) =>
    Results.Ok(await service.UpdateMemberAsync(id, dto, user.UserId())));
// The service reports whether a member was deleted: true gives 204 and false gives 404.
members.MapDelete("/{id:guid}", async (Guid id, IMemberService service) =>
    await service.DeleteMemberByIdAsync(id) ? Results.NoContent() : Results.NotFound());
// Approval takes the payment transaction id from the body and passes the caller's id from the
// token.
members.MapPost("/{id:guid}/approve", async (Guid id, ApproveRequest body, ClaimsPrincipal user, IMemberService service) =>
    Results.Ok(await service.ApproveRegistrationAsync(id, body.PaymentTransactionId, user.UserId())));
// The reason is optional in RejectRequest, so a body without one binds with Reason null.
members.MapPost("/{id:guid}/reject", async (Guid id, RejectRequest body, IMemberService service) =>
    Results.Ok(await service.RejectRegistrationAsync(id, body.PaymentTransactionId, body.Reason)));

// These two location lookups sit outside the members group but require the Members policy.
api.MapGet("/squad-locations", async (string? searchTerm, ISquadLocationService service) =>
    Results.Ok(await service.GetSquadLocationsAsync(searchTerm))).RequireAuthorization("Members");
api.MapGet("/organizations/{id:int}/squad-locations", async (int id, string? searchTerm, ISquadLocationService service) =>
    Results.Ok(await service.GetOrganizationSquadLocationsAsync(id, searchTerm))).RequireAuthorization("Members");

var renewals = api.MapGroup("/renewals").RequireAuthorization("Renewals");
renewals.MapGet("/", async (HttpRequest request, IMembershipRenewalService service) =>
    Results.Ok(await service.GetRenewalsAsync(request.ToQueryParameters())));
// "pending" is not a GUID, so it never matches the /{id:guid} route.
renewals.MapGet("/pending", async (HttpRequest request, IMembershipRenewalService service) =>
    Results.Ok(await service.GetPendingRenewalsAsync(request.ToQueryParameters())));
renewals.MapGet("/{id:guid}", async (Guid id, IMembershipRenewalService service) => OkOrNotFound(await service.GetRenewalByIdAsync(id)));
renewals.MapPost("/", async (CreateMembershipRenewalDto dto, ClaimsPrincipal user, IMembershipRenewalService service) =>
    await Created("/api/renewals", service.CreateRenewalAsync(dto, user.UserId()), c => c.Id));
renewals.MapPut("/{id:guid}", async (Guid id, UpdateMembershipRenewalDto dto, IMembershipRenewalService service) =>
    Results.Ok(await service.UpdateRenewalAsync(id, dto)));
// As with members, the service's boolean chooses 204 (deleted) or 404 (not found).
renewals.MapDelete("/{id:guid}", async (Guid id, IMembershipRenewalService service) =>
    await service.DeleteRenewalAsync(id) ? Results.NoContent() : Results.NotFound());
renewals.MapPost("/{id:guid}/approve", async (Guid id, ApproveRequest body, ClaimsPrincipal user, IMembershipRenewalService service) =>
    Results.Ok(await service.ApproveRenewalAsync(id, body.PaymentTransactionId, user.UserId())));
renewals.MapPost("/{id:guid}/reject", async (Guid id, RejectRequest body, IMembershipRenewalService service) =>
    Results.Ok(await service.RejectRenewalAsync(id, body.PaymentTransactionId, body.Reason)));

// Payments have no list or create route in this group. Payments are created under
// /members/{memberId}/payments below.
var payments = api.MapGroup("/payments").RequireAuthorization("Payments");
payments.MapGet("/{id:guid}", async (Guid id, IPaymentTransactionService service) => OkOrNotFound(await service.GetByIdAsync(id)));
payments.MapPut("/{id:guid}", async (Guid id, UpdatePaymentTransactionDto dto, IPaymentTransactionService service) =>
    Results.Ok(await service.UpdateAsync(id, dto)));
payments.MapDelete("/{id:guid}", async (Guid id, IPaymentTransactionService service) =>
{
    await service.DeleteAsync(id);
    return Results.NoContent();
});
payments.MapPost("/{id:guid}/approve", async (Guid id, ClaimsPrincipal user, IPaymentTransactionService service) =>
{
    await service.ApproveAsync(id, user.UserId());
    return Results.Ok();
});
// RejectPaymentRequest's Reason is a non-nullable string, unlike the optional reason in
// RejectRequest.
payments.MapPost("/{id:guid}/reject", async (Guid id, RejectPaymentRequest body, IPaymentTransactionService service) =>
{
    await service.RejectAsync(id, body.Reason);
    return Results.Ok();
});
// renewalId is an optional query value. The Location header points at /api/payments/{id}, even
// though the route is nested under the member.
api.MapPost("/members/{memberId:guid}/payments", async (Guid memberId, Guid? renewalId, CreatePaymentTransactionDto dto, ClaimsPrincipal user,
        IPaymentTransactionService service) =>
    await Created("/api/payments", service.CreateAsync(memberId, renewalId, dto, user.UserId()), c => c.Id))
    .RequireAuthorization("Payments");

// Blocks until the host shuts down.
app.Run();

public partial class Program;
