using MembershipPortal.Infrastructure.Persistence;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;

namespace MembershipPortal.Tests;

/// <summary>
/// The API with its own wiring, on a test database made anew for each run, sending mail to a
/// loopback SMTP sink.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    private const string ConnectionString =
        "Host=127.0.0.1;Port=5432;Database=membership_portal_test;Username=postgres;Password=postgres";

    public SmtpSink Smtp { get; } = new();

    public ApiFactory()
    {
        using var context = new ApplicationDbContext(
            new DbContextOptionsBuilder<ApplicationDbContext>().UseNpgsql(ConnectionString).Options);
        context.Database.EnsureDeleted();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
        builder.UseSetting("SmtpSettings:Port", Smtp.Port.ToString());
    }

    protected override void Dispose(bool disposing)
    {
        Smtp.Dispose();
        base.Dispose(disposing);
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory>;
