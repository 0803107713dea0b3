/*
 * Scans the executing assembly for concrete classes whose names end in "Service" and registers
 * each as scoped under its matching interface.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace MembershipPortal.Application;

public static class ConfigureServices
{
    public static IServiceCollection AddApplicationServices(this IServiceCollection services)
    {
        var serviceTypes = Assembly.GetExecutingAssembly()
            .GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("Service"))
            .ToList();

        foreach (var serviceType in serviceTypes)
        {
            var interfaceType = serviceType.GetInterface($"I{serviceType.Name}");
            if (interfaceType is not null)
            {
                services.AddScoped(interfaceType, serviceType);
            }
        }

        return services;
    }
}
