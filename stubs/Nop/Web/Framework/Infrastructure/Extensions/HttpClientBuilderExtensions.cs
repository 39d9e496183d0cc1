// Stand-in for nopCommerce's Nop.Web.Framework: the HTTP client proxy configuration.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Web.Framework.Infrastructure.Extensions;

public static class HttpClientBuilderExtensions
{
    /// <summary>
    /// Configures the client to use the platform's proxy; the stand-in has no proxy settings, so
    /// the builder is returned unchanged.
    /// </summary>
    public static IHttpClientBuilder WithProxy(this IHttpClientBuilder httpClientBuilder)
    {
        return httpClientBuilder;
    }
}
