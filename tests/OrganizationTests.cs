/*
 * Covers organizations and membership types through the admin API: create, read, page and update,
 * a 404 for an unknown id, and the rule that organization codes and membership type names are
 * unique ignoring case.
 */
using System.Net;
using System.Net.Http.Json;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Tests;

public class OrganizationTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task Organizations_are_created_read_listed_and_updated()
    {
        var admin = await AdminAsync();
        var created = await CreateOrganizationAsync(admin);

        var read = await GetAsync<OrganizationDto>(admin, $"/api/organizations/{created.Id}");
        Assert.Equal((created.Code, created.Name), (read.Code, read.Name));
        // A page of 200 is requested so the new organization shows up among those other tests have
        // left in the shared database.
        var page = await GetAsync<PagedResult<OrganizationDto>>(admin, "/api/organizations?page=1&pageSize=200");
        Assert.Contains(page.Items, o => o.Id == created.Id);

        var updated = await PutAsync<OrganizationDto>(admin, $"/api/organizations/{created.Id}",
            new UpdateOrganizationDto(created.Code, "Renamed", "Cooperative", false));
        Assert.Equal(("Renamed", "Cooperative", false), (updated.Name, updated.Type, updated.IsActive));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/organizations/999999")).StatusCode);
    }

    [Fact]
    public async Task Organization_code_is_unique_ignoring_case_but_kept_by_its_owner()
    {
        var admin = await AdminAsync();
        var first = await CreateOrganizationAsync(admin);
        var second = await CreateOrganizationAsync(admin);

        // The lowercased code of the first organization counts as a duplicate, so codes are
        // compared ignoring case.
        var duplicate = await admin.PostAsJsonAsync("/api/organizations", new CreateOrganizationDto(first.Code.ToLower(), "Other", "Bank", true));
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);
        // Updating the second organization to the first one's code is refused in the same way.
        var taken = await admin.PutAsJsonAsync($"/api/organizations/{second.Id}", new UpdateOrganizationDto(first.Code, "Other", "Bank", true));
        Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);

        // The owner may save its own code again in another case, and the new casing is stored as
        // sent.
        var own = await PutAsync<OrganizationDto>(admin, $"/api/organizations/{first.Id}",
            new UpdateOrganizationDto(first.Code.ToLower(), first.Name, first.Type, true));
        Assert.Equal(first.Code.ToLower(), own.Code);
    }

    [Fact]
    public async Task Membership_types_are_created_read_listed_and_updated()
    {
        var admin = await AdminAsync();
        var created = await CreateMembershipTypeAsync(admin);

        // Record equality compares every field, so the read must match the create response
        // exactly.
        Assert.Equal(created, await GetAsync<MembershipTypeDto>(admin, $"/api/membership-types/{created.Id}"));
        var page = await GetAsync<PagedResult<MembershipTypeDto>>(admin, "/api/membership-types?pageSize=200");
        Assert.Contains(page.Items, t => t.Id == created.Id);

        // Uppercasing its own name is accepted on update. The later create with the lowercased
        // name is refused, so names are unique ignoring case.
        var updated = await PutAsync<MembershipTypeDto>(admin, $"/api/membership-types/{created.Id}",
            new UpdateMembershipTypeDto(created.Name.ToUpper(), "Life Member", 2500m, "For life", false, 9));
        Assert.Equal(new MembershipTypeDto(created.Id, created.Name.ToUpper(), "Life Member", 2500m, "For life", false, 9), updated);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/membership-types/999999")).StatusCode);

        var duplicate = await admin.PostAsJsonAsync("/api/membership-types",
            new CreateMembershipTypeDto(created.Name.ToLower(), "Copy", 1m, null, true, 1));
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);
    }
}
