/*
 * Runs once at startup against a service provider. It opens its own scope because
 * ApplicationDbContext is registered as scoped.
 */
using MembershipPortal.Domain.Entities.Auth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MembershipPortal.Infrastructure.Persistence;

/// <summary>
/// Creates the schema and, on an empty database, seeds one permission per API area, an Admin role
/// holding all of them and the admin user from the "AdminUser" settings.
/// </summary>
public static class DatabaseInitializer
{
    /// <summary>
    /// Names are seeded only on the first run. Adding a name later has no effect on a database that
    /// already holds permissions.
    /// </summary>
    public static readonly string[] PermissionNames =
        ["Users", "Roles", "Organizations", "MembershipTypes", "Squads", "Members", "Renewals", "Payments"];

    public static async Task InitializeDatabaseAsync(this IServiceProvider services)
    {
        await using var scope = services.CreateAsyncScope();
        var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        // EnsureCreatedAsync creates the schema only when the database does not exist yet. It does
        // not apply migrations or alter an existing schema.
        await context.Database.EnsureCreatedAsync();

        // Any permission row marks the database as seeded, and the whole seed is then skipped, the
        // admin user included.
        if (await context.Permissions.AnyAsync())
            return;

        var permissions = PermissionNames.Select(name => new ApplicationPermission(name, $"Access to {name}")).ToList();
        var role = new ApplicationRole("Admin", "Holds every permission");
        context.Permissions.AddRange(permissions);
        context.Roles.Add(role);
        // The links use role.Id and p.Id before anything is saved, so these ids must already be
        // set when the objects are constructed.
        context.RolePermissions.AddRange(permissions.Select(p => new ApplicationRolePermission(role.Id, p.Id)));
        await context.SaveChangesAsync();

        var admin = scope.ServiceProvider.GetRequiredService<IConfiguration>().GetSection("AdminUser");
        var user = new ApplicationUser
        {
            UserName = admin["Email"],
            Email = admin["Email"],
            Name = admin["Name"] ?? string.Empty,
            EmailConfirmed = true
        };
        // AdminUser:Password must be present. UserManager checks it against the password rules,
        // and any failure is thrown with all error descriptions joined by spaces.
        var result = await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().CreateAsync(user, admin["Password"]!);
        if (!result.Succeeded)
            throw new InvalidOperationException(string.Join(" ", result.Errors.Select(e => e.Description)));

        // The join row is written directly, with the ids of the user just created and the role
        // seeded above.
        context.UserRoles.Add(new ApplicationUserRole { UserId = user.Id, RoleId = role.Id });
        await context.SaveChangesAsync();
    }
}
