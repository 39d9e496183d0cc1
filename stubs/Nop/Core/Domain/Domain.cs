// Stand-in for nopCommerce's Nop.Core: the domain entities, settings and constants the plugin uses.
namespace Nop.Core.Domain.Configuration
{
    /// <summary>
    /// A stored setting value.
    /// </summary>
    public class Setting : BaseEntity
    {
        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the store id; 0 means the value is shared by all stores.
        /// </summary>
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public static class NopCustomerDefaults
    {
        /// <summary>
        /// System name of the administrators customer role.
        /// </summary>
        public const string AdministratorsRoleName = "Administrators";
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the culture, e.g. "en-US".
        /// </summary>
        public string LanguageCulture { get; set; }

        /// <summary>
        /// Gets or sets the two-letter SEO code, e.g. "en".
        /// </summary>
        public string UniqueSeoCode { get; set; }

        public bool Published { get; set; }

        public int DisplayOrder { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }

        public string ResourceName { get; set; }

        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    /// <summary>
    /// A platform log entry.
    /// </summary>
    public class Log : BaseEntity
    {
        public int LogLevelId { get; set; }

        public string ShortMessage { get; set; }

        public string FullMessage { get; set; }

        public DateTime CreatedOnUtc { get; set; }
    }

    public enum LogLevel
    {
        Debug = 10,
        Information = 20,
        Warning = 30,
        Error = 40,
        Fatal = 50
    }
}

namespace Nop.Core.Domain.Messages
{
    using Nop.Core.Configuration;

    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }

        public string DisplayName { get; set; }
    }

    public class EmailAccountSettings : ISettings
    {
        /// <summary>
        /// Gets or sets the id of the email account used when none is specified.
        /// </summary>
        public int DefaultEmailAccountId { get; set; }
    }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the run period in seconds.
        /// </summary>
        public int Seconds { get; set; }

        /// <summary>
        /// Gets or sets the assembly-qualified type name of the IScheduleTask to run.
        /// </summary>
        public string Type { get; set; }

        public bool Enabled { get; set; }

        public bool StopOnError { get; set; }

        public DateTime? LastEnabledUtc { get; set; }

        public DateTime? LastStartUtc { get; set; }

        public DateTime? LastEndUtc { get; set; }

        public DateTime? LastSuccessUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    /// <summary>
    /// A permission, granted to the customer roles mapped to it.
    /// </summary>
    public class PermissionRecord : BaseEntity
    {
        public string Name { get; set; }

        public string SystemName { get; set; }

        public string Category { get; set; }
    }

    /// <summary>
    /// Grants a permission to a customer role (by the role's system name).
    /// </summary>
    public class PermissionRecordRoleMapping : BaseEntity
    {
        public int PermissionRecordId { get; set; }

        public string RoleName { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the comma-separated host names of the store.
        /// </summary>
        public string Hosts { get; set; }

        public int DefaultLanguageId { get; set; }

        public bool SslEnabled { get; set; }
    }
}
