/*
 * Static holder for one IServiceProvider. Configure must run before GetService, which throws when
 * the type is not registered.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Fit.Base.Utils;

public static class ServiceLocator
{
    private static IServiceProvider serviceProvider;

    public static void Configure(IServiceProvider sp)
    {
        serviceProvider = sp;
    }

    public static T GetService<T>()
    {
        return serviceProvider.GetRequiredService<T>();
    }
}
