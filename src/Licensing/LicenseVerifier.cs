/*
 * Checks a license key of the form prefix.payload.signature, with payload and signature in
 * base64url. The signature must be a valid ECDSA P-256/SHA-256 signature of the raw payload bytes
 * under the embedded public key. Only then is the payload parsed as JSON and its product name
 * compared. Every failure, including malformed input or an exception, returns null rather than
 * throwing.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Nop.Plugin.Misc.InstagramAutomation.Licensing;

internal static class LicenseBase64Url
{
    public static string Encode(byte[] bytes)
    {
        // Standard base64 with the padding removed and '+' and '/' replaced by '-' and '_'.
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public static byte[] Decode(string value)
    {
        var base64 = value.Replace('-', '+').Replace('_', '/');
        // Restores the padding that Encode removes: a length of 2 mod 4 gains "==" and 3 gains
        // "=", so "YQ" becomes "YQ==". A remainder of 1 is left as it is, and FromBase64String
        // then throws.
        switch (base64.Length % 4)
        {
            case 2: base64 += "=="; break;
            case 3: base64 += "="; break;
        }

        return Convert.FromBase64String(base64);
    }
}

internal sealed class LicensePayload
{
    [JsonPropertyName("product")] public string Product { get; set; }
    [JsonPropertyName("edition")] public string Edition { get; set; }
    [JsonPropertyName("tier")] public string Tier { get; set; }
    [JsonPropertyName("domains")] public string[] Domains { get; set; }
    [JsonPropertyName("maxDomains")] public int MaxDomains { get; set; }
    [JsonPropertyName("type")] public string Type { get; set; }
    [JsonPropertyName("issuedAt")] public DateTime? IssuedAt { get; set; }
    [JsonPropertyName("expiresAt")] public DateTime? ExpiresAt { get; set; }
    [JsonPropertyName("licensedTo")] public string LicensedTo { get; set; }
}

internal static class LicenseVerifier
{
    public static LicensePayload? Verify(string? licenseKey)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
            return null;

        try
        {
            var parts = licenseKey.Trim().Split('.');
            if (parts.Length != 3)
                return null;

            if (!string.Equals(parts[0], InstagramAutomationLicenseDefaults.LicensePrefix, StringComparison.Ordinal))
                return null;

            var payloadBytes = LicenseBase64Url.Decode(parts[1]);
            var signature = LicenseBase64Url.Decode(parts[2]);

            using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(InstagramAutomationLicenseDefaults.EmbeddedPublicKeyBase64), out _);

            // The signature covers the exact decoded payload bytes and is checked before any JSON
            // is read from them.
            if (!ecdsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256))
                return null;

            var payload = JsonSerializer.Deserialize<LicensePayload>(payloadBytes);
            if (payload == null)
                return null;

            // The product comparison is ordinal, so it is case-sensitive.
            if (!string.Equals(payload.Product, InstagramAutomationLicenseDefaults.ProductSystemName, StringComparison.Ordinal))
                return null;

            return payload;
        }
        catch
        {
            return null;
        }
    }
}
