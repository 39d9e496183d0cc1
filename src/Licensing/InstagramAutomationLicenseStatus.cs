/*
 * Result of one license check, set once through init properties by the license service or by the
 * Trial and FailOpen factories.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Licensing;

public sealed class InstagramAutomationLicenseStatus
{
    public bool IsValid { get; init; }
    /// <summary>
    /// Trial is just the negation of IsValid, so a fail-open status does not count as a trial.
    /// </summary>
    public bool IsTrial => !IsValid;

    public bool IsExpired { get; init; }
    public bool IsInGracePeriod { get; init; }
    public bool IsDevelopmentHost { get; init; }

    public string Edition { get; init; }
    public string Tier { get; init; }
    public string Type { get; init; }

    public IReadOnlyList<string> LicensedDomains { get; init; } = Array.Empty<string>();
    public int MaxDomains { get; init; }

    public DateTime? ExpiresAtUtc { get; init; }

    /// <summary>
    /// Treats no expiry, an expiry in year 2100 or later, or one more than 50 years from now as
    /// perpetual.
    /// </summary>
    public bool IsPerpetual =>
        ExpiresAtUtc == null || ExpiresAtUtc.Value.Year >= 2100 || ExpiresAtUtc.Value > DateTime.UtcNow.AddYears(50);

    public string LicensedTo { get; init; }
    public string CurrentHost { get; init; }

    public bool HasSignedLicense { get; init; }
    public bool IsFailOpen { get; init; }

    public static InstagramAutomationLicenseStatus Trial(string currentHost) =>
        new() { IsValid = false, CurrentHost = currentHost };

    /// <summary>
    /// Counts as valid and sets IsFailOpen, so callers can tell an evaluation error apart from a
    /// real license.
    /// </summary>
    public static InstagramAutomationLicenseStatus FailOpen(string currentHost) =>
        new() { IsValid = true, IsFailOpen = true, CurrentHost = currentHost };
}
