// Stand-in for nopCommerce's Nop.Data and installation service: creates and seeds the host's database.
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Data;

public static class NopSetup
{
    public const string StoreName = "Stand-in store";

    /// <summary>
    /// Creates the host's missing tables and, on a database without a store, seeds one store (at
    /// <see cref="NopStandInOptions.StoreUrl"/>), the languages en-US and es-MX, one email account
    /// (the default one), the encryption key and the host's strings the plugin shows.
    /// </summary>
    /// <param name="services">Services registered by AddNopStandIn.</param>
    public static async Task EnsureDatabaseAsync(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);

        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;
        provider.GetRequiredService<IMigrationManager>().ApplyUpMigrations(typeof(NopSetup).Assembly, MigrationProcessType.Installation);

        var storeRepository = provider.GetRequiredService<IRepository<Store>>();
        if (await storeRepository.Table.AnyAsync())
            return;

        var languageRepository = provider.GetRequiredService<IRepository<Language>>();
        var english = new Language { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en", Published = true, DisplayOrder = 1 };
        var spanish = new Language { Name = "Español (México)", LanguageCulture = "es-MX", UniqueSeoCode = "mx", Published = true, DisplayOrder = 2 };
        await languageRepository.InsertAsync(english);
        await languageRepository.InsertAsync(spanish);

        var storeUrl = new Uri(provider.GetRequiredService<NopStandInOptions>().StoreUrl, UriKind.Absolute);
        await storeRepository.InsertAsync(new Store
        {
            Name = StoreName,
            Url = storeUrl.AbsoluteUri.EndsWith('/') ? storeUrl.AbsoluteUri : storeUrl.AbsoluteUri + "/",
            Hosts = storeUrl.Authority,
            DefaultLanguageId = english.Id,
            SslEnabled = storeUrl.Scheme == Uri.UriSchemeHttps
        });

        var emailAccount = new EmailAccount { Email = "store@example.com", DisplayName = StoreName };
        await provider.GetRequiredService<IRepository<EmailAccount>>().InsertAsync(emailAccount);

        var settingService = provider.GetRequiredService<ISettingService>();
        await settingService.SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = emailAccount.Id });
        await settingService.SaveSettingAsync(new SecuritySettings { EncryptionKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)) });

        // The host's own strings that the plugin shows.
        var localizationService = provider.GetRequiredService<ILocalizationService>();
        await localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            { ["Admin.Common.All"] = "All", ["Admin.Plugins.Saved"] = "The plugin settings have been saved." }, english.Id);
        await localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            { ["Admin.Common.All"] = "Todos", ["Admin.Plugins.Saved"] = "La configuración del plugin se ha guardado." }, spanish.Id);
    }
}
