/*
 * Base for the API tests. Every subclass joins the "api" collection, so all tests share one
 * ApiFactory, one test database and one SMTP sink, and data left by one test is visible to the
 * next. The helpers therefore give codes and names a random suffix, and tests limit their checks
 * to the squad or organization they created. Requests go through HttpClients from the factory, and
 * ReadAsync turns a non-success status into a failed assertion that shows the status and body.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Shared.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MembershipPortal.Tests;

/// <summary>
/// Calls the API over HTTP as a client would, signed in with a bearer token.
/// </summary>
[Collection("api")]
public abstract class ApiTest(ApiFactory factory)
{
    protected ApiFactory Factory { get; } = factory;

    protected IConfiguration Configuration => Factory.Services.GetRequiredService<IConfiguration>();

    /// <summary>
    /// Appends the first eight hex digits of a new GUID, so Unique("ORG") yields "ORG" followed by
    /// eight hex characters, eleven in all.
    /// </summary>
    protected static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Uses a client without an Authorization header; a failed login fails the test inside
    /// ReadAsync.
    /// </summary>
    protected async Task<AuthResultDto> LoginAsync(string userName, string password) =>
        await ReadAsync<AuthResultDto>(await Factory.CreateClient().PostAsJsonAsync("/api/auth/login", new LoginRequestDto(userName, password)));

    protected HttpClient ClientWith(string accessToken)
    {
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return client;
    }

    protected async Task<HttpClient> SignInAsync(string userName, string password) =>
        ClientWith((await LoginAsync(userName, password)).AccessToken);

    /// <summary>
    /// Signs in with the admin account from the host's configuration, so AdminUser:Email and
    /// AdminUser:Password must be set for the tests.
    /// </summary>
    protected Task<HttpClient> AdminAsync() => SignInAsync(Configuration["AdminUser:Email"]!, Configuration["AdminUser:Password"]!);

    protected static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    protected static async Task<T> GetAsync<T>(HttpClient client, string url) => await ReadAsync<T>(await client.GetAsync(url));

    protected static async Task<T> PostAsync<T>(HttpClient client, string url, object body) =>
        await ReadAsync<T>(await client.PostAsJsonAsync(url, body));

    protected static async Task<T> PutAsync<T>(HttpClient client, string url, object body) =>
        await ReadAsync<T>(await client.PutAsJsonAsync(url, body));

    protected static Task<OrganizationDto> CreateOrganizationAsync(HttpClient admin, string name = "Bank") =>
        PostAsync<OrganizationDto>(admin, "/api/organizations", new CreateOrganizationDto(Unique("ORG"), Unique(name), "Bank", true));

    protected static Task<MembershipTypeDto> CreateMembershipTypeAsync(HttpClient admin) =>
        PostAsync<MembershipTypeDto>(admin, "/api/membership-types",
            new CreateMembershipTypeDto(Unique("type"), Unique("Type "), 500m, null, true, 1));

    /// <summary>
    /// The POST returns only a SquadDto, so the squad is read again to get its locations with their
    /// ids.
    /// </summary>
    protected static async Task<SquadDetailDto> CreateSquadAsync(HttpClient admin, params CreateSquadLocationDto[] locations)
    {
        var squad = await PostAsync<SquadDto>(admin, "/api/squads", new CreateSquadDto(Unique("SQ"), Unique("Squad "), "", true, [.. locations]));
        return await GetAsync<SquadDetailDto>(admin, $"/api/squads/{squad.Id}");
    }

    protected static async Task<Guid> CreateUserAsync(HttpClient admin, string email, string password, params Guid[] roleIds) =>
        await PostAsync<Guid>(admin, "/api/users", new CreateApplicationUserDto(email, password, "User " + email, [.. roleIds.Select(r => r.ToString())]));

    /// <summary>
    /// A membership type and a squad with one location of a new organization, to put members in.
    /// </summary>
    protected static async Task<(MembershipTypeDto Type, SquadDetailDto Squad)> CreateMemberSetupAsync(HttpClient admin)
    {
        var organization = await CreateOrganizationAsync(admin);
        return (await CreateMembershipTypeAsync(admin), await CreateSquadAsync(admin, new CreateSquadLocationDto(organization.Id, "Main")));
    }

    /// <summary>
    /// An empty MemberNo lets the API assign a number. The defaults are joined 2024-01-15, expiry
    /// 2099-03-31 and residence as the communication address, and tests change single fields with a
    /// with expression.
    /// </summary>
    protected static CreateMemberDto NewMember(MembershipTypeDto type, SquadDetailDto squad, string fullName = "Member",
        CreatePaymentTransactionDto? payment = null) =>
        new("", fullName, "O+", type.Id, squad.Locations[0].Id, "9000000000", null, "member@example.com", "Office Road", "560001",
            "Home Street", "560002", null, MemberStatus.Active, true, new DateTime(2024, 1, 15), new DateTime(2099, 3, 31), null, null,
            CommunicationAddressType.Residence, payment);

    protected static CreatePaymentTransactionDto Payment(decimal amount = 500m) => new(amount, "Cash", null, "REF-1", null);
}
