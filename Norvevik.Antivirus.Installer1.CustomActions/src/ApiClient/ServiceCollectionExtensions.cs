namespace Norvevik.Antivirus.ApiClient;

using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the API client; <paramref name="basePath"/> gives the API's base address, ending in '/'.
    /// </summary>
    public static IServiceCollection AddAntivirusApiClient(this IServiceCollection services,
        Func<IServiceProvider, string> basePath)
    {
        return services.AddSingleton<IAntivirusApiClient>(sp =>
            new AntivirusApiClient(new HttpClient { BaseAddress = new Uri(basePath(sp)) }));
    }
}
