/*
 * Declares the plugin's eleven permissions to the nopCommerce permission system and exposes their
 * system names as constants for the menu and other callers. AllConfigs gives each permission a
 * display name, its system name and the shared CATEGORY, and grants it by default to the
 * administrators role only. AllPermissionSystemNames lists the same eleven names in the same
 * order. The two lists are kept in step by hand, so a new permission needs a constant plus an
 * entry in each list.
 */
using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace Nop.Plugin.Misc.InstagramAutomation.Infrastructure;

public class InstagramPermissionConfigManager : IPermissionConfigManager
{
    /// <summary>
    /// All of these permissions are grouped under this one category name.
    /// </summary>
    public const string CATEGORY = "InstagramAutomation";
    /// <summary>
    /// The menu consumer and the configs below both refer to these constants, so each system name
    /// is written only once.
    /// </summary>
    public const string DASHBOARD = "Misc.InstagramAutomation.Dashboard";
    public const string APPROVAL_QUEUE = "Misc.InstagramAutomation.ApprovalQueue";
    public const string KEYWORDS = "Misc.InstagramAutomation.Keywords";
    public const string FLOW_TEMPLATES = "Misc.InstagramAutomation.FlowTemplates";
    public const string LIBRARY = "Misc.InstagramAutomation.Library";
    public const string ACCOUNTS = "Misc.InstagramAutomation.Accounts";
    public const string TOKEN = "Misc.InstagramAutomation.Token";
    public const string EVENTS = "Misc.InstagramAutomation.Events";
    public const string LOGS = "Misc.InstagramAutomation.Logs";
    public const string META_APP = "Misc.InstagramAutomation.MetaApp";
    public const string CONFIGURATION = "Misc.InstagramAutomation.Configuration";

    /// <summary>
    /// Because the property is expression-bodied, every read builds a new list of new
    /// PermissionConfig objects. Each permission starts assigned only to the administrators role,
    /// and other roles must be granted it separately.
    /// </summary>
    public IList<PermissionConfig> AllConfigs =>
    [
        new PermissionConfig(
            "Instagram Automation. Access the dashboard",
            DASHBOARD,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage the approval queue",
            APPROVAL_QUEUE,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage keywords",
            KEYWORDS,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage flow templates",
            FLOW_TEMPLATES,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage the flow library",
            LIBRARY,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage connected accounts",
            ACCOUNTS,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage tokens",
            TOKEN,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. View events",
            EVENTS,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. View logs",
            LOGS,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage the Meta app",
            META_APP,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName]),

        new PermissionConfig(
            "Instagram Automation. Manage the configuration",
            CONFIGURATION,
            CATEGORY,
            [NopCustomerDefaults.AdministratorsRoleName])
    ];

    /// <summary>
    /// Also static and rebuilt on every read, this holds exactly the names used in AllConfigs, for
    /// callers that need the names without the configs.
    /// </summary>
    public static IReadOnlyList<string> AllPermissionSystemNames =>
    [
        DASHBOARD,
        APPROVAL_QUEUE,
        KEYWORDS,
        FLOW_TEMPLATES,
        LIBRARY,
        ACCOUNTS,
        TOKEN,
        EVENTS,
        LOGS,
        META_APP,
        CONFIGURATION
    ];
}
