// Stand-in for CodeBeam.MudBlazor.Extensions (not served): AddMudExtensions, which Program.cs calls.
// MudLoading and MudScrollbar here need no service beyond those of AddMudServices.
using Microsoft.Extensions.DependencyInjection;

namespace MudExtensions.Services;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMudExtensions(this IServiceCollection services) => services;
}
