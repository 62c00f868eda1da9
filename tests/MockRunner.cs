using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Hosting;
using Orleans.Serialization;
using Orleans.Serialization.Buffers;
using Orleans.Serialization.Cloning;
using Orleans.Serialization.Codecs;
using Orleans.Serialization.Serializers;

namespace Fit.Test;

/// <summary>
/// The grain factory that the first commit's tests ask the service provider for.
/// </summary>
public interface IAdvancedGrainFactory
{
    T GetGrain<T>(long key) where T : IGrainWithIntegerKey;
}

/// <summary>
/// Runs test code against an in-process Orleans silo, set up as the app sets up its own: grain
/// arguments (delegates among them) pass through by reference.
/// </summary>
public class MockRunner
{
    private readonly Action<IServiceCollection> configureServices;

    public MockRunner(Action<IServiceCollection> configureServices = null) => this.configureServices = configureServices;

    public async Task ExecuteAsync(Func<IServiceProvider, Task> test)
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Services.AddSingleton<IGeneralizedCodec, PassThroughSerializer>();
        builder.Services.AddSingleton<IGeneralizedCopier, PassThroughSerializer>();
        builder.Services.AddSingleton<ITypeFilter, PassThroughSerializer>();
        builder.Services.AddSingleton<IAdvancedGrainFactory, GrainFactory>();
        configureServices?.Invoke(builder.Services);
        builder.UseOrleans(silo => silo.UseLocalhostClustering(FreePort(), FreePort()));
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

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private sealed class GrainFactory(IGrainFactory grainFactory) : IAdvancedGrainFactory
    {
        public T GetGrain<T>(long key) where T : IGrainWithIntegerKey => grainFactory.GetGrain<T>(key);
    }

    private sealed class PassThroughSerializer : IGeneralizedCodec, IGeneralizedCopier, ITypeFilter
    {
        public object DeepCopy(object input, CopyContext context) => input;
        bool IGeneralizedCodec.IsSupportedType(Type type) => true;
        bool IGeneralizedCopier.IsSupportedType(Type type) => true;
        public bool? IsTypeAllowed(Type type) => true;
        public object ReadValue<TInput>(ref Reader<TInput> reader, Orleans.Serialization.WireProtocol.Field field) => null;
        public void WriteField<TBufferWriter>(ref Writer<TBufferWriter> writer, uint fieldIdDelta, Type expectedType, object value) where TBufferWriter : System.Buffers.IBufferWriter<byte> { }
    }
}
