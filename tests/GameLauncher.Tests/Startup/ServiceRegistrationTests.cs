/*
 * Resolves every service that App.ConfigureServices registers. The descriptor list is read by
 * reflection from non-public members of the dependency-injection service provider.
 */
using System.Reflection;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Tests.Startup;

/// <summary>Every registration App.ConfigureServices makes can be resolved.</summary>
public class ServiceRegistrationTests
{
    [AvaloniaFact]
    public async Task EveryRegistration_Resolves()
    {
        await using var backend = await StandIn.StartAsync();
        var provider = StandIn.ConfigureServices();

        // The provider keeps its descriptors in its (internal) call-site factory.
        var factory = provider.GetType().GetProperty("CallSiteFactory", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(provider)!;
        var descriptors = (ServiceDescriptor[])factory.GetType().GetProperty("Descriptors", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(factory)!;
        var failures = new List<string>();
        // Keyed services and open generic definitions are skipped, because they cannot be resolved
        // by type alone. For each service type, GetServices must return as many instances as there
        // are registrations, and GetRequiredService must succeed. Failures are collected so that
        // all of them are reported at once.
        foreach (var group in descriptors.Where(d => !d.IsKeyedService && !d.ServiceType.IsGenericTypeDefinition).GroupBy(d => d.ServiceType))
        {
            try
            {
                if (provider.GetServices(group.Key).Count() != group.Count()) failures.Add(group.Key.FullName + ": missing");
                provider.GetRequiredService(group.Key);
            }
            catch (Exception ex) { failures.Add(group.Key.FullName + ": " + ex.Message); }
        }

        // Confirms the reflected list is the real one by finding the dialog service in it.
        Assert.Contains(descriptors, d => d.ServiceType == typeof(GameLauncher.Services.Dialog.IDialogService));
        Assert.Empty(failures);
    }
}
