/*
 * Registers the persistence layer: the PostgreSQL context built from the DefaultConnection string,
 * the repositories, the unit of work, and Identity stores on that same context. Every registration
 * is scoped, so within one request all repositories and the unit of work share one
 * ApplicationDbContext. A single SaveChanges therefore writes all of their changes together.
 */
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Domain.Entities.Auth;
using MembershipPortal.Infrastructure.Persistence;
using MembershipPortal.Infrastructure.Repositories;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MembershipPortal.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddDbContext<ApplicationDbContext>(options =>
            options.UseNpgsql(configuration.GetConnectionString("DefaultConnection")));

        // The open generic serves any IRepository<T, K> that has no registration of its own. The
        // closed registrations below win for their exact types.
        services.AddScoped(typeof(IRepository<,>), typeof(Repository<,>));
        services.AddScoped<IRepository<PaymentTransaction, Guid>, PaymentTransactionRepository>();
        services.AddScoped<IMemberRepository, MemberRepository>();
        services.AddScoped<IMembershipRenewalRepository, MembershipRenewalRepository>();
        services.AddScoped<ISquadRepository, SquadRepository>();
        services.AddScoped<IUnitOfWork, UnitOfWork>();

        // The default token providers supply the password reset tokens that AuthService generates.
        services.AddIdentityCore<ApplicationUser>()
            .AddRoles<ApplicationRole>()
            .AddEntityFrameworkStores<ApplicationDbContext>()
            .AddDefaultTokenProviders();

        return services;
    }
}
