/*
 * Integration tests for the auth endpoints: sign-in, refresh-token rotation, sign-out, refusals
 * without valid credentials, the current-user view, password reset through mail captured by
 * Factory.Smtp, and password change. Admin credentials come from configuration. Other users are
 * created through the admin client before they sign in.
 */
using System.Net;
using System.Net.Http.Json;
using System.Web;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Infrastructure.Persistence;

namespace MembershipPortal.Tests;

public class AuthTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task Sign_in_refresh_and_sign_out()
    {
        var anonymous = Factory.CreateClient();
        var first = await LoginAsync(Configuration["AdminUser:Email"]!, Configuration["AdminUser:Password"]!);

        // Refresh rotates the token: the response carries a new refresh token, and the one just
        // spent is refused with 401 if it is sent again.
        var second = await PostAsync<AuthResultDto>(anonymous, "/api/auth/refresh", new RefreshRequestDto(first.RefreshToken));
        Assert.NotEqual(first.RefreshToken, second.RefreshToken);
        Assert.Equal(HttpStatusCode.Unauthorized,
            (await anonymous.PostAsJsonAsync("/api/auth/refresh", new RefreshRequestDto(first.RefreshToken))).StatusCode);

        var client = ClientWith(second.AccessToken);
        // Logging out with the access token also invalidates the current refresh token, so a
        // refresh with it afterwards answers 401.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/auth/logout", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized,
            (await anonymous.PostAsJsonAsync("/api/auth/refresh", new RefreshRequestDto(second.RefreshToken))).StatusCode);
    }

    [Fact]
    public async Task Wrong_password_and_missing_token_are_refused()
    {
        var anonymous = Factory.CreateClient();
        var login = await anonymous.PostAsJsonAsync("/api/auth/login", new LoginRequestDto(Configuration["AdminUser:Email"]!, "Wrong@12345"));
        Assert.Equal(HttpStatusCode.Unauthorized, login.StatusCode);
        // Without a bearer token, both the me endpoint and a permission-guarded area answer 401
        // rather than 403.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/api/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/api/organizations")).StatusCode);
    }

    [Fact]
    public async Task Current_user_has_roles_and_permissions()
    {
        var me = await GetAsync<UserDto>(await AdminAsync(), "/api/auth/me");

        Assert.Equal(Configuration["AdminUser:Email"], me.Email);
        Assert.Equal(["Admin"], me.Roles);
        // The seeded Admin role holds every permission that DatabaseInitializer defines, Renewals
        // among them.
        Assert.Equal(DatabaseInitializer.PermissionNames.Length, me.Permissions.Count);
        Assert.Contains("Renewals", me.Permissions);
    }

    [Fact]
    public async Task Forgotten_password_is_reset_through_the_mailed_link()
    {
        var email = Unique("reset") + "@example.com";
        await CreateUserAsync(await AdminAsync(), email, "Start@12345");
        var anonymous = Factory.CreateClient();

        // An unknown address answers 200 and sends nothing: the next mail is the known user's.
        Assert.Equal(HttpStatusCode.OK,
            (await anonymous.PostAsJsonAsync("/api/auth/forgot-password", new SendPasswordResetDto("nobody@example.com"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK,
            (await anonymous.PostAsJsonAsync("/api/auth/forgot-password", new SendPasswordResetDto(email))).StatusCode);

        var message = await Factory.Smtp.NextMessageAsync();
        Assert.Equal(email, message.To.Mailboxes.Single().Address);
        // The reset link is the body line that starts with the configured ResetPasswordUrl. Its
        // query carries the email and the token that the reset request below sends back.
        var link = new Uri(message.TextBody!.Split('\n').Single(l => l.StartsWith(Configuration["ResetPasswordUrl"]!)).Trim());
        var query = HttpUtility.ParseQueryString(link.Query);
        Assert.Equal(email, query["email"]);

        Assert.Equal(HttpStatusCode.OK,
            (await anonymous.PostAsJsonAsync("/api/auth/reset-password", new ResetPasswordDto(email, query["token"]!, "Renewed@12345"))).StatusCode);
        // Signing in with the new password shows that the reset was applied.
        await LoginAsync(email, "Renewed@12345");
    }

    [Fact]
    public async Task Change_password_needs_the_old_password()
    {
        var email = Unique("change") + "@example.com";
        await CreateUserAsync(await AdminAsync(), email, "Start@12345");
        var client = await SignInAsync(email, "Start@12345");

        var wrong = await client.PostAsJsonAsync("/api/auth/change-password", new ChangePasswordDto(email, "Wrong@12345", "Other@12345"));
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        // A wrong old password answers 400 with a body that is a JSON array of error strings.
        Assert.Contains("Incorrect password.", (await wrong.Content.ReadFromJsonAsync<string[]>())!);

        var changed = await client.PostAsJsonAsync("/api/auth/change-password", new ChangePasswordDto(email, "Start@12345", "Changed@12345"));
        Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
        await LoginAsync(email, "Changed@12345");
    }
}
