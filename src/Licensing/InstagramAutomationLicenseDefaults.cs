/*
 * Holds the licensing constants shared by the verifier and the license service: the key prefix,
 * the product name a payload must carry, the grace period, the trial limits, the status cache key
 * prefix and the public key used to check signatures.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Licensing;

public static class InstagramAutomationLicenseDefaults
{
    public const string LicensePrefix = "LSIG1";
    public const string ProductSystemName = "Misc.InstagramAutomation";

    /// <summary>
    /// An expired license stays usable for this many days after its expiry, so one expired 10 days
    /// ago is in grace while one expired 15 days ago is not.
    /// </summary>
    public const int GracePeriodDays = 14;
    public const int TrialMaxKeywords = 1;
    public const int TrialMaxAccounts = 1;

    /// <summary>
    /// Every per-host status cache key starts with this prefix, and InvalidateCache removes entries
    /// by it.
    /// </summary>
    public const string LicenseStatusCacheKey = "Nop.plugin.instagramautomation.license.status";
    public const string DefaultPurchaseUrl = "https://plugin-vendor.example";

    private const string TestPublicKeyBase64 =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9RbgAvxG76wVVbiae1U8tmm5bv7qLLROLNt2lSWLnKIg1xqIA4acaYmv1Qz0vKJYYK4C+YPalwI5dFMcx8l0iw==";

    public static bool EnforcementOn => true;

    /// <summary>
    /// Uses the build-injected key when it is non-empty, otherwise the test key.
    /// </summary>
    public static string EmbeddedPublicKeyBase64 =>
        string.IsNullOrEmpty(BuildInjectedPublicKeyBase64)
            ? TestPublicKeyBase64
            : BuildInjectedPublicKeyBase64;

    private static void GetBuildInjectedPublicKey(ref string value)
    {
        value = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEYm9v/k6ouGramtJmO1migX/qe0pl52iPTLOXgjWHQOliIxa0ZAtsqXOKOTMdrGAd90LTR+JBBcWgo1esvF6G8Q==";
    }

    private static string BuildInjectedPublicKeyBase64
    {
        get
        {
            string value = null;
            GetBuildInjectedPublicKey(ref value);
            return value;
        }
    }
}
