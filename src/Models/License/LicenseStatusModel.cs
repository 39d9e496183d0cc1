using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.License;

/// <summary>
/// View model describing the current licence state.
/// </summary>
public record LicenseStatusModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets a value indicating whether the licence is valid.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the licence is in evaluation mode.
    /// </summary>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the licence is in its grace period.
    /// </summary>
    public bool IsInGracePeriod { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the licence has expired.
    /// </summary>
    public bool IsExpired { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the current host is a development host.
    /// </summary>
    public bool IsDevelopmentHost { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a signed licence exists.
    /// </summary>
    public bool HasSignedLicense { get; set; }

    /// <summary>
    /// Gets or sets the edition name.
    /// </summary>
    public string Edition { get; set; }

    /// <summary>
    /// Gets or sets the tier name.
    /// </summary>
    public string Tier { get; set; }

    /// <summary>
    /// Gets or sets the licence type name.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// Display string of the licensed domains.
    /// </summary>
    public string LicensedDomains { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of domains.
    /// </summary>
    public int MaxDomains { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the licence is perpetual (no expiry).
    /// </summary>
    public bool IsPerpetual { get; set; }

    /// <summary>
    /// Gets or sets the expiry display text.
    /// </summary>
    public string ExpiresAt { get; set; }

    /// <summary>
    /// Gets or sets the licensee name.
    /// </summary>
    public string LicensedTo { get; set; }

    /// <summary>
    /// Gets or sets the current host.
    /// </summary>
    public string CurrentHost { get; set; }

    /// <summary>
    /// Gets or sets the purchase URL.
    /// </summary>
    public string PurchaseUrl { get; set; }
}
