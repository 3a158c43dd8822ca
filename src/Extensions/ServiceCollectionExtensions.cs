/*
 * Adds the analytics dependencies to a service collection and returns it for chaining.
 */
using GameLauncher.Services.Analytics;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers analytics services.
    /// </summary>
    public static IServiceCollection AddAnalyticsServices(this IServiceCollection services)
    {
        // Makes HTTP client creation available to the analytics service.
        services.AddHttpClient();
        // One shared instance per container.
        services.AddSingleton<AnalyticsService>();

        return services;
    }
}
