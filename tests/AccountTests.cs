/*
 * Integration tests that drive the users, roles and permissions endpoints as the admin, and in one
 * case as a user whose only role carries a single permission. Roles are built by CreateRoleAsync
 * from permission names, and users are then created with those roles. Each test reads the results
 * back through the API to check what was stored and what is refused.
 */
using System.Net;
using System.Net.Http.Json;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Infrastructure.Persistence;

namespace MembershipPortal.Tests;

public class AccountTests(ApiFactory factory) : ApiTest(factory)
{
    /// <summary>
    /// Looks up permission ids by name from the live permission list. A name absent from that list
    /// is dropped without error, which gives a role with fewer permissions. The new role's Guid is
    /// read from the POST response.
    /// </summary>
    private static async Task<Guid> CreateRoleAsync(HttpClient admin, params string[] permissionNames)
    {
        var permissions = await GetAsync<List<ApplicationPermissionDto>>(admin, "/api/permissions");
        return await PostAsync<Guid>(admin, "/api/roles", new CreateApplicationRoleDto(Unique("role"), "Test role",
            [.. permissions.Where(p => permissionNames.Contains(p.Name)).Select(p => p.Id)]));
    }

    [Fact]
    public async Task Users_are_created_with_roles_listed_and_updated()
    {
        var admin = await AdminAsync();
        var firstRole = await CreateRoleAsync(admin, "Members");
        var secondRole = await CreateRoleAsync(admin, "Squads");
        var email = Unique("user") + "@example.com";

        var id = await CreateUserAsync(admin, email, "Start@12345", firstRole);
        var created = await GetAsync<ApplicationUserWithRolesDto>(admin, $"/api/users/{id}");
        Assert.Equal((email, "User " + email), (created.User.Email, created.User.Name));
        Assert.Equal([firstRole], created.Roles.Select(r => r.Id));
        // The large page size lets the new user be found on the first page without paging.
        Assert.Contains((await GetAsync<PagedResult<ApplicationUserDto>>(admin, "/api/users?pageSize=500")).Items, u => u.Id == id);

        // The role list in the update replaces the user's roles, so only the second role remains
        // afterwards.
        await PutAsync<ApplicationUserDto>(admin, $"/api/users/{id}", new UpdateApplicationUserDto(email, email, "Renamed", [secondRole.ToString()]));
        var updated = await GetAsync<ApplicationUserWithRolesDto>(admin, $"/api/users/{id}");
        Assert.Equal("Renamed", updated.User.Name);
        Assert.Equal([secondRole], updated.Roles.Select(r => r.Id));

        // Creating a user with an email already in use is refused, while an unknown user id
        // answers 404.
        var duplicate = await admin.PostAsJsonAsync("/api/users", new CreateApplicationUserDto(email, "Start@12345", "Copy", []));
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/users/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Roles_carry_their_permissions_through_create_update_and_delete()
    {
        var admin = await AdminAsync();
        // The permission list holds exactly the names that DatabaseInitializer seeds.
        Assert.Equal(DatabaseInitializer.PermissionNames.Length, (await GetAsync<List<ApplicationPermissionDto>>(admin, "/api/permissions")).Count);

        var id = await CreateRoleAsync(admin, "Organizations", "Payments");
        var role = await GetAsync<ApplicationRoleWithPermissionDto>(admin, $"/api/roles/{id}");
        // Order sorts the names, so the check does not depend on the order in which the API
        // returns them.
        Assert.Equal(["Organizations", "Payments"], role.Permission.Select(p => p.PermissionName).Order());
        Assert.Contains((await GetAsync<List<ApplicationRoleDto>>(admin, "/api/roles")), r => r.Id == id);

        var squads = (await GetAsync<List<ApplicationPermissionDto>>(admin, "/api/permissions")).Single(p => p.Name == "Squads");
        var payments = role.Permission.Single(p => p.PermissionName == "Payments").PermissionId;
        var name = Unique("renamed");
        // The update passes a null description, and the following read shows the original
        // description kept while the permission set is replaced by Payments and Squads.
        Assert.Equal(name, (await PutAsync<ApplicationRoleDto>(admin, $"/api/roles/{id}",
            new UpdateApplicationRoleDto(name, null, role.ConcurrencyStamp!, [payments, squads.Id]))).Name);
        var updated = await GetAsync<ApplicationRoleWithPermissionDto>(admin, $"/api/roles/{id}");
        Assert.Equal("Test role", updated.Description);
        Assert.Equal(["Payments", "Squads"], updated.Permission.Select(p => p.PermissionName).Order());

        // The stamp read before the update is stale now.
        var stale = await admin.PutAsJsonAsync($"/api/roles/{id}", new UpdateApplicationRoleDto("Other", null, role.ConcurrencyStamp!, []));
        Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);

        // After the role is deleted, it no longer appears in the role listing.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/roles/{id}")).StatusCode);
        Assert.DoesNotContain((await GetAsync<List<ApplicationRoleDto>>(admin, "/api/roles")), r => r.Id == id);
    }

    [Fact]
    public async Task A_user_reaches_only_the_areas_its_roles_permit()
    {
        var admin = await AdminAsync();
        var roleId = await CreateRoleAsync(admin, "MembershipTypes");
        var email = Unique("limited") + "@example.com";
        await CreateUserAsync(admin, email, "Start@12345", roleId);
        var user = await SignInAsync(email, "Start@12345");

        var me = await GetAsync<UserDto>(user, "/api/auth/me");
        // The me endpoint lists exactly the permissions of the user's one role.
        Assert.Equal(["MembershipTypes"], me.Permissions);
        Assert.Single(me.Roles);

        // With only MembershipTypes granted, that area answers 200, while organizations and even
        // the users area answer 403.
        Assert.Equal(HttpStatusCode.OK, (await user.GetAsync("/api/membership-types")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/api/organizations")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/api/users")).StatusCode);
    }
}
