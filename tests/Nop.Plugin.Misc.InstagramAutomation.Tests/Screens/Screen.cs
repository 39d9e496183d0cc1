using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Host;
using Nop.Services.Localization;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Screens;

/// <summary>
/// A browser-like user of the admin screens on a fresh host: opens pages, submits their forms with the fields the
/// page holds (as a browser would) and posts the JSON buttons with the page's antiforgery token.
/// </summary>
public sealed class Screen : IDisposable
{
    private readonly HostFactory _factory = new();

    public Screen()
    {
        Client = _factory.CreateHttpsClient();
    }

    public HttpClient Client { get; }

    public Task<T> Services<T>(Func<IServiceProvider, Task<T>> action) => _factory.WithServicesAsync(action);

    public Task<string> Text(string key) => Services(services =>
        services.GetRequiredService<ILocalizationService>().GetResourceAsync("Plugins.Misc.InstagramAutomation." + key));

    /// <summary>
    /// Opens a page; it must render.
    /// </summary>
    public async Task<string> OpenAsync(string url)
    {
        var response = await Client.GetAsync(url);
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"GET {url}: {(int)response.StatusCode} {html[..Math.Min(html.Length, 2000)]}");
        return html;
    }

    /// <summary>
    /// Opens a page, changes some fields of its form number <paramref name="formIndex"/> (a null value removes the
    /// field, as an unticked checkbox) and submits it with <paramref name="button"/>; answers the page shown after.
    /// </summary>
    public Task<(string Url, string Html)> SubmitAsync(string url, IDictionary<string, string> changes,
        string button = "save", int formIndex = 0) => SubmitAsync(Client, url, changes, button, formIndex);

    /// <inheritdoc cref="SubmitAsync(string, IDictionary{string, string}, string, int)"/>
    public static async Task<(string Url, string Html)> SubmitAsync(HttpClient client, string url, IDictionary<string, string> changes,
        string button = "save", int formIndex = 0)
    {
        var opened = await client.GetAsync(url);
        var page = await opened.Content.ReadAsStringAsync();
        Assert.True(opened.StatusCode == HttpStatusCode.OK, $"GET {url}: {(int)opened.StatusCode} {page[..Math.Min(page.Length, 2000)]}");
        var form = Regex.Matches(page, "<form\\b([^>]*)>(.*?)</form>", RegexOptions.Singleline)
            .Where(match => match.Groups[1].Value.Contains("method=\"post\""))
            .ElementAt(formIndex);
        var action = Regex.Match(form.Groups[1].Value, "action=\"([^\"]*)\"");
        var fields = FormFields(form.Groups[2].Value);
        foreach (var (name, value) in changes)
        {
            fields.RemoveAll(field => field.Key == name);
            if (value != null)
                fields.Add(new(name, value));
        }

        if (button != null)
            fields.Add(new(button, string.Empty));

        var response = await client.PostAsync(action.Success ? WebUtility.HtmlDecode(action.Groups[1].Value) : url, new FormUrlEncodedContent(fields));
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"POST {url}: {(int)response.StatusCode} {html[..Math.Min(html.Length, 2000)]}");
        return (response.RequestMessage!.RequestUri!.PathAndQuery, html);
    }

    /// <summary>
    /// Posts a button that submits a form of its own (Delete, Duplicate) from the page at <paramref name="pageUrl"/>;
    /// answers the page shown after the redirect.
    /// </summary>
    public async Task<string> PostFormAsync(string pageUrl, string postUrl, IDictionary<string, string> fields)
    {
        var response = await HostFactory.PostWithTokenAsync(Client, pageUrl, postUrl, fields);
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"POST {postUrl}: {(int)response.StatusCode} {html[..Math.Min(html.Length, 2000)]}");
        return html;
    }

    /// <summary>
    /// Posts a JSON action as the buttons of the page at <paramref name="pageUrl"/> do, and reads the answer.
    /// </summary>
    public async Task<JsonElement> PostJsonAsync(string pageUrl, string postUrl, IDictionary<string, string> fields = null)
    {
        var response = await HostFactory.PostWithTokenAsync(Client, pageUrl, postUrl, fields);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"POST {postUrl}: {(int)response.StatusCode} {body[..Math.Min(body.Length, 2000)]}");
        return JsonDocument.Parse(body).RootElement.Clone();
    }

    /// <summary>
    /// The fields a browser submits: named inputs (checkboxes only when ticked), textareas and selected options.
    /// </summary>
    private static List<KeyValuePair<string, string>> FormFields(string form)
    {
        static string Attribute(string tag, string name) =>
            Regex.Match(tag, $"\\b{name}=\"([^\"]*)\"") is { Success: true } match ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;

        var fields = new List<KeyValuePair<string, string>>();
        foreach (Match input in Regex.Matches(form, "<input\\b[^>]*>"))
        {
            var (name, type) = (Attribute(input.Value, "name"), Attribute(input.Value, "type"));
            if (name != null && !((type is "checkbox" or "radio") && !Regex.IsMatch(input.Value, "\\schecked\\b")))
                fields.Add(new(name, Attribute(input.Value, "value") ?? string.Empty));
        }

        foreach (Match textarea in Regex.Matches(form, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
            fields.Add(new(Attribute(textarea.Groups[1].Value, "name"), WebUtility.HtmlDecode(textarea.Groups[2].Value.TrimStart('\r', '\n'))));

        foreach (Match select in Regex.Matches(form, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Groups[2].Value, "<option\\b[^>]*>").Select(option => option.Value).ToList();
            var selected = options.FirstOrDefault(option => Regex.IsMatch(option, "\\sselected\\b")) ?? options.FirstOrDefault();
            if (selected != null && Attribute(select.Groups[1].Value, "name") != null)
                fields.Add(new(Attribute(select.Groups[1].Value, "name"), Attribute(selected, "value") ?? string.Empty));
        }

        return fields;
    }

    public void Dispose() => _factory.Dispose();
}

public static class JsonExtensions
{
    /// <summary>
    /// A property whatever the casing the host's serializer gives it.
    /// </summary>
    public static JsonElement Get(this JsonElement element, string name) =>
        element.EnumerateObject().First(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase)).Value;
}
