// Stand-in for nopCommerce's Nop.Web.Framework: the HTTP client proxy configuration, here sending the outside hosts to their stand-ins.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Web.Framework.Infrastructure.Extensions;

public static class HttpClientBuilderExtensions
{
    /// <summary>
    /// Configures the client to use the platform's proxy. In the stand-in, requests for the outside hosts
    /// (<see cref="OutsideServerAddresses.Hosts"/>) go to the addresses the host registered in
    /// <see cref="OutsideServerAddresses"/>; every other request passes unchanged.
    /// </summary>
    public static IHttpClientBuilder WithProxy(this IHttpClientBuilder httpClientBuilder)
    {
        return httpClientBuilder.AddHttpMessageHandler(services =>
            new OutsideServerHandler(services.GetService<OutsideServerAddresses>()));
    }

    private sealed class OutsideServerHandler(OutsideServerAddresses addresses) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri;
            if (uri != null && OutsideServerAddresses.Hosts.Contains(uri.Host, StringComparer.OrdinalIgnoreCase))
            {
                // An outside host is never called for real: with no stand-in address the request fails here.
                if (addresses == null || !addresses.TryGet(uri.Host, out var address))
                    throw new HttpRequestException($"No stand-in address is set for {uri.Host} (host setting \"OutsideServers\").");

                request.Headers.TryAddWithoutValidation("X-Forwarded-Host", uri.Host);
                request.RequestUri = new UriBuilder(uri) { Scheme = address.Scheme, Host = address.Host, Port = address.Port }.Uri;
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}

/// <summary>
/// The addresses of the outside servers' stand-ins, by the host name the plugin calls; the host registers it as a
/// singleton and sets each address once its stand-in listens.
/// </summary>
public class OutsideServerAddresses
{
    public static readonly string[] Hosts = ["graph.instagram.com", "graph.facebook.com", "api.telegram.org"];

    private readonly ConcurrentDictionary<string, Uri> _addresses = new(StringComparer.OrdinalIgnoreCase);

    public void Set(string host, Uri address) => _addresses[host] = address;

    public bool TryGet(string host, out Uri address) => _addresses.TryGetValue(host, out address);
}
