using System.Net;
using System.Net.Sockets;
using Fit.ZenmeNix.BlazorApp;
using Microsoft.Extensions.Hosting;
using Orleans.Configuration;

namespace Fit.Test;

/// <summary>
/// The grain factory that the first commit's tests ask the service provider for.
/// </summary>
public interface IAdvancedGrainFactory
{
    T GetGrain<T>(long key) where T : IGrainWithIntegerKey;
}

/// <summary>
/// Runs test code against an in-process Orleans silo, set up by the app's own
/// ProgramHelper.AddOrleansConfiguration (grain arguments, delegates among them, pass through by
/// reference), on free ports so that several silos can run at once.
/// </summary>
public class MockRunner
{
    private readonly Action<IServiceCollection> configureServices;

    public MockRunner(Action<IServiceCollection> configureServices = null) => this.configureServices = configureServices;

    public async Task ExecuteAsync(Func<IServiceProvider, Task> test)
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Services.AddSingleton<IAdvancedGrainFactory, GrainFactory>();
        configureServices?.Invoke(builder.Services);
        builder.AddOrleansConfiguration();
        var (siloPort, gatewayPort) = (FreePort(), FreePort());
        builder.Services.Configure<EndpointOptions>(x => (x.SiloPort, x.GatewayPort) = (siloPort, gatewayPort));
        using var host = builder.Build();
        await host.StartAsync();
        try
        {
            await test(host.Services);
        }
        finally
        {
            await host.StopAsync();
        }
    }

    internal static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private sealed class GrainFactory(IGrainFactory grainFactory) : IAdvancedGrainFactory
    {
        public T GetGrain<T>(long key) where T : IGrainWithIntegerKey => grainFactory.GetGrain<T>(key);
    }
}
