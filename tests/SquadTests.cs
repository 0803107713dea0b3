/*
 * Tests squads through the admin API. It covers squad CRUD with locations, assigning users,
 * location and branch lookups by organization, and the squad-location search used by dropdowns.
 * Each test builds two organizations and a squad with three locations, so the checks can tell
 * organizations and branches apart.
 */
using System.Net;
using System.Net.Http.Json;
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Tests;

public class SquadTests(ApiFactory factory) : ApiTest(factory)
{
    /// <summary>
    /// Two organizations and a squad with Main in the first, East and West in the second.
    /// </summary>
    private static async Task<(OrganizationDto First, OrganizationDto Second, SquadDetailDto Squad)> CreateSquadWithLocationsAsync(HttpClient admin)
    {
        var first = await CreateOrganizationAsync(admin);
        var second = await CreateOrganizationAsync(admin);
        var squad = await CreateSquadAsync(admin, new CreateSquadLocationDto(first.Id, "Main"),
            new CreateSquadLocationDto(second.Id, "East"), new CreateSquadLocationDto(second.Id, "West"));
        return (first, second, squad);
    }

    [Fact]
    public async Task Squads_are_created_listed_updated_and_deleted()
    {
        var admin = await AdminAsync();
        var (first, second, squad) = await CreateSquadWithLocationsAsync(admin);

        // A page of 500 is read so the new squad is found among squads other tests have left; it
        // has no users and three locations.
        var listed = (await GetAsync<PagedResult<SquadDto>>(admin, "/api/squads?pageSize=500")).Items.Single(s => s.Id == squad.Id);
        Assert.Equal((0, 3), (listed.UserCount, listed.LocationCount));
        // A lowercased copy of the code is refused, so squad codes are unique ignoring case.
        var duplicate = await admin.PostAsJsonAsync("/api/squads", new CreateSquadDto(squad.Code.ToLower(), "Copy", "", true, []));
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);

        var main = squad.Locations.Single(l => l.BranchName == "Main");
        var east = squad.Locations.Single(l => l.BranchName == "East");
        // Locations with an id are updated, so Main becomes Main Road. The location with a null id
        // is added, and West, which is left out, is removed, so the count stays at three.
        var updated = await PutAsync<SquadDto>(admin, $"/api/squads/{squad.Id}", new UpdateSquadDto(squad.Code, "Renamed", "Described", false,
            [new(main.Id, first.Id, "Main Road"), new(east.Id, second.Id, "East"), new(null, second.Id, "North")]));
        Assert.Equal(("Renamed", false, 3), (updated.Name, updated.IsActive, updated.LocationCount));
        var detail = await GetAsync<SquadDetailDto>(admin, $"/api/squads/{squad.Id}");
        Assert.Equal(["East", "Main Road", "North"], detail.Locations.Select(l => l.BranchName).Order());
        Assert.Equal("Described", detail.Description);

        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/squads/{squad.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/squads/{squad.Id}")).StatusCode);
    }

    [Fact]
    public async Task Users_are_assigned_listed_and_removed()
    {
        var admin = await AdminAsync();
        var (_, _, squad) = await CreateSquadWithLocationsAsync(admin);
        var leader = await CreateUserAsync(admin, Unique("leader") + "@example.com", "Start@12345");
        var member = await CreateUserAsync(admin, Unique("member") + "@example.com", "Start@12345");
        var late = await CreateUserAsync(admin, Unique("late") + "@example.com", "Start@12345");
        var url = $"/api/squads/{squad.Id}/users";

        // Each entry pairs a user id with whether that user leads the squad.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync(url, new[] { new AssignUsersToSquadDto(leader, true), new(member, false) })).StatusCode);
        var users = await GetAsync<List<SquadUserDto>>(admin, url);
        Assert.Equal([(leader, true), (member, false)], users.OrderByDescending(u => u.IsLeader).Select(u => (u.UserId, u.IsLeader)));
        // CreateUserAsync names each user "User " plus the email, and this email starts with
        // leader.
        Assert.StartsWith("User leader", users.Single(u => u.IsLeader).UserName);
        Assert.Equal(2, (await GetAsync<SquadDetailDto>(admin, $"/api/squads/{squad.Id}")).Users.Count);

        // Assigning a user who is already in the squad is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync(url, new[] { new AssignUsersToSquadDto(member, false) })).StatusCode);
        // One unknown id makes the whole batch fail with 404. The count stays at two, so late is
        // not added either.
        var unknown = await admin.PostAsJsonAsync(url, new[] { new AssignUsersToSquadDto(late, false), new(Guid.NewGuid(), false) });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal(2, (await GetAsync<List<SquadUserDto>>(admin, url)).Count);

        Assert.Equal(squad.Id, await GetAsync<Guid>(admin, $"/api/squads/of-user/{leader}"));
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"{url}/{leader}")).StatusCode);
        Assert.Equal([member], (await GetAsync<List<SquadUserDto>>(admin, url)).Select(u => u.UserId));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/squads/of-user/{leader}")).StatusCode);

        // Deleting the squad also ends its users' membership, so the member no longer maps to any
        // squad.
        await admin.DeleteAsync($"/api/squads/{squad.Id}");
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/squads/of-user/{member}")).StatusCode);
    }

    [Fact]
    public async Task A_squad_lists_one_location_per_organization_and_its_branches()
    {
        var admin = await AdminAsync();
        var (first, second, squad) = await CreateSquadWithLocationsAsync(admin);

        // Three locations across two organizations give one entry per organization.
        var locations = await GetAsync<List<SquadLocationDetailDto>>(admin, $"/api/squads/{squad.Id}/locations");
        Assert.Equal([first.Id, second.Id], locations.Select(l => l.OrganizationId).Order());
        // The organization code filter ignores case and returns the organization's code and name.
        var narrowed = await GetAsync<List<SquadLocationDetailDto>>(admin, $"/api/squads/{squad.Id}/locations?organizationCode={second.Code.ToLower()}");
        Assert.Equal((second.Code, second.Name), (narrowed.Single().OrganizationCode, narrowed.Single().OrganizationName));

        var branches = $"/api/squads/{squad.Id}/locations/{second.Id}/branches";
        Assert.Equal(["East", "West"], (await GetAsync<List<SquadLocationDto>>(admin, branches)).Select(b => b.BranchName).Order());
        // "aS" matches East ignoring case, but not West, which contains "es" and no "as".
        Assert.Equal(["East"], (await GetAsync<List<SquadLocationDto>>(admin, branches + "?branchName=aS")).Select(b => b.BranchName));
    }

    [Fact]
    public async Task Squad_location_lists_are_searched_by_organization_and_branch()
    {
        var admin = await AdminAsync();
        var (first, second, _) = await CreateSquadWithLocationsAsync(admin);

        // The uppercased name of the second organization still matches both of its branches,
        // ordered East then West by branch name. SquadCode and SquadName hold the organization's
        // code and name.
        var bySecond = await GetAsync<List<SquadLocationListDto>>(admin, $"/api/squad-locations?searchTerm={second.Name.ToUpper()}");
        Assert.Equal([$"{second.Name} - East", $"{second.Name} - West"], bySecond.Select(l => l.DisplayName));
        Assert.All(bySecond, l => Assert.Equal((second.Code, second.Name, second.Code), (l.SquadCode, l.SquadName, l.OrganizationCode)));

        var ofFirst = $"/api/organizations/{first.Id}/squad-locations";
        Assert.Equal(["Main"], (await GetAsync<List<SquadLocationListDto>>(admin, ofFirst)).Select(l => l.BranchName));
        // The list for one organization matches part of a branch name, and East, which belongs to
        // the second organization, is not found under the first.
        Assert.Equal(["Main"], (await GetAsync<List<SquadLocationListDto>>(admin, ofFirst + "?searchTerm=mai")).Select(l => l.BranchName));
        Assert.Empty(await GetAsync<List<SquadLocationListDto>>(admin, ofFirst + "?searchTerm=East"));
    }
}
