/*
 * Defines the nopCommerce plugin entry class. It receives ten platform and plugin services through
 * its constructor and keeps each one in a read-only field for its other members to use. Two static
 * helpers produce random lowercase hex tokens from the cryptographic random generator, and they do
 * not depend on any injected service.
 */
using Nop.Core;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using System;
using System.Security.Cryptography;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// nopCommerce plugin class.
/// </summary>
public partial class InstagramAutomationPlugin : BasePlugin, IMiscPlugin
{
    #region Fields

    /// <summary>
    /// All of these fields are readonly, so each one is set once in the constructor and cannot be
    /// reassigned afterwards.
    /// </summary>
    private readonly IEncryptionService _encryptionService;
    private readonly IFlowDefinitionParser _flowDefinitionParser;
    private readonly IFlowTemplateService _flowTemplateService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IMigrationManager _migrationManager;
    private readonly IPermissionService _permissionService;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly ISettingService _settingService;
    private readonly IWebHelper _webHelper;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor.
    /// </summary>
    public InstagramAutomationPlugin(
        IEncryptionService encryptionService,
        IFlowDefinitionParser flowDefinitionParser,
        IFlowTemplateService flowTemplateService,
        ILocalizationService localizationService,
        IMigrationManager migrationManager,
        IPermissionService permissionService,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        IWebHelper webHelper,
        ILanguageService languageService)
    {
        _encryptionService = encryptionService;
        _flowDefinitionParser = flowDefinitionParser;
        _flowTemplateService = flowTemplateService;
        _localizationService = localizationService;
        _migrationManager = migrationManager;
        _permissionService = permissionService;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _webHelper = webHelper;
        _languageService = languageService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds a 256-bit token from 32 bytes of the cryptographic random generator; hex-encoding
    /// gives two characters per byte, so the result is 64 characters long.
    /// </summary>
    private static string GenerateVerifyToken()
    {
        // Convert.ToHexString emits uppercase digits, so the result is lowered; for example, bytes
        // 0x0A and 0xFF become "0AFF" and then "0aff".
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    }

    /// <summary>
    /// Uses the same construction as the verify token, but each call draws its own random bytes, so
    /// this secret is generated independently of that token.
    /// </summary>
    private static string GenerateTelegramWebhookSecret()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    }

    #endregion
}
