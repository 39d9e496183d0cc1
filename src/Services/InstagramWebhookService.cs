/*
 * Handles Meta webhook traffic for a store: it answers the subscription handshake, checks the HMAC
 * signature of a raw request body, and stores each entry of a JSON payload as an InstagramEvent.
 * The handshake and the signature check both load the store's InstagramAutomationSettings and
 * decrypt a stored secret before comparing. PersistEventsAsync reads each entry's time and applies
 * the replay window. It then hashes the entry into an event id so that entries already stored are
 * skipped, links an account by the entry id, and logs through the event-log service under the
 * trace id kept on the event.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Configuration;
using Nop.Services.Security;
using Nop.Plugin.Misc.InstagramAutomation;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public class InstagramWebhookService : IInstagramWebhookService
{
    private readonly IEncryptionService _encryptionService;
    private readonly IInstagramAccountService _accountService;
    private readonly IRepository<InstagramEvent> _eventRepository;
    private readonly ISettingService _settingService;
    private readonly ISocialEventLogService _eventLogService;

    // Reject webhook entries whose own `time` field is more than this far in the past.
    private static readonly TimeSpan ReplayWindow = TimeSpan.FromMinutes(10);

    // Valid range for DateTimeOffset.FromUnixTimeSeconds (year 1 .. 9999 UTC). Anything outside
    // this throws ArgumentOutOfRangeException.
    private const long MinUnixSeconds = -62135596800L;  // 0001-01-01T00:00:00Z
    private const long MaxUnixSeconds = 253402300799L;  // 9999-12-31T23:59:59Z

    public InstagramWebhookService(
        IEncryptionService encryptionService,
        IInstagramAccountService accountService,
        IRepository<InstagramEvent> eventRepository,
        ISettingService settingService,
        ISocialEventLogService eventLogService)
    {
        _encryptionService = encryptionService;
        _accountService = accountService;
        _eventRepository = eventRepository;
        _settingService = settingService;
        _eventLogService = eventLogService;
    }

    /// <summary>
    /// Joins store, object type, entry id, the entry's time text and its full raw JSON with pipes,
    /// then hashes the result with SHA-256 into 64 lowercase hex characters. A byte-identical
    /// resend gives the same id, but any change in the entry body gives a new one. A null entry id
    /// or a missing time adds empty text.
    /// </summary>
    static string BuildEventId(int storeId, string objectType, string entryId, JsonElement entry)
    {
        var entryTime = entry.TryGetProperty("time", out var t) ? t.ToString() : string.Empty;
        var canonical = $"{storeId}|{objectType}|{entryId}|{entryTime}|{entry.GetRawText()}";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonical))).ToLowerInvariant();
    }

    // Webhook entries may encode `time` as a string or a number, in seconds or milliseconds.
    // DateTimeOffset.FromUnixTimeSeconds is strict (it throws for out-of-range), so the raw
    // value has to be range-checked first.
    static DateTime? ReadEntryTimeUtc(JsonElement entry)
    {
        if (!entry.TryGetProperty("time", out var timeProp))
            return null;

        long value;
        // Only whole numbers parse, so a fractional number or a non-numeric string ends in a null
        // result.
        var parsed = timeProp.ValueKind switch
        {
            JsonValueKind.String when long.TryParse(timeProp.GetString(), out var s) => (long?)s,
            JsonValueKind.Number when timeProp.TryGetInt64(out var n) => (long?)n,
            _ => null
        };
        if (parsed is null)
            return null;
        value = parsed.Value;

        // Seconds are tried first, and the millisecond reading is reached only when the value lies
        // outside the seconds range. Example: 1700000000000 exceeds MaxUnixSeconds (253402300799),
        // so it becomes 1700000000 seconds.
        var asDateTime = FromEpochSeconds(value);
        if (asDateTime.HasValue)
            return asDateTime;

        // Fallback: treat as milliseconds. Leaves the `null` return for any other unusable value.
        return FromEpochSeconds(value / 1000);
    }

    static DateTime? FromEpochSeconds(long value)
    {
        return value < MinUnixSeconds || value > MaxUnixSeconds
            ? null
            : DateTimeOffset.FromUnixTimeSeconds(value).UtcDateTime;
    }

    static SocialPlatform ResolvePlatform(string objectType)
    {
        // Only an object type of "page", in any case, maps to Facebook; every other value, null
        // included, maps to Instagram.
        return string.Equals(objectType, "page", StringComparison.OrdinalIgnoreCase)
            ? SocialPlatform.Facebook
            : SocialPlatform.Instagram;
    }

    public async Task<string?> VerifySubscriptionAsync(int storeId, string mode, string verifyToken, string challenge)
    {
        // The mode must equal "subscribe" exactly, case included. Returning the challenge
        // unchanged signals success, and null refuses the handshake.
        if (!string.Equals(mode, "subscribe", StringComparison.Ordinal))
            return null;

        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        if (string.IsNullOrEmpty(settings.WebhookVerifyTokenEncrypted))
            return null;

        var expectedToken = _encryptionService.DecryptText(settings.WebhookVerifyTokenEncrypted, "");

        // An empty decrypted token is rejected before comparing, so an empty request token can
        // never match; the comparison is ordinal and case-sensitive.
        if (string.IsNullOrEmpty(expectedToken) || !string.Equals(verifyToken, expectedToken, StringComparison.Ordinal))
            return null;

        return challenge;
    }

    public async Task<bool> IsValidSignatureAsync(int storeId, byte[] rawBody, string signatureHeader)
    {
        if (rawBody == null || string.IsNullOrWhiteSpace(signatureHeader))
            return false;

        // The prefix is matched case-insensitively and stripped below; Convert.FromHexString
        // accepts hex digits in either case.
        if (!signatureHeader.StartsWith("sha256=", StringComparison.OrdinalIgnoreCase))
            return false;

        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        if (string.IsNullOrEmpty(settings.MetaAppSecretEncrypted))
            return false;

        var appSecret = _encryptionService.DecryptText(settings.MetaAppSecretEncrypted, "");
        
        if (string.IsNullOrEmpty(appSecret))
            return false;

        // Meta webhook signature = HMAC_SHA256(key=appSecret, data=rawBody).
        // HashData's first arg is the KEY.
        var expected = HMACSHA256.HashData(Encoding.UTF8.GetBytes(appSecret), rawBody);
        var provided = signatureHeader["sha256=".Length..];

        byte[] providedBytes;
        try
        {
            // Non-hex characters or an odd digit count make this throw FormatException, which
            // becomes a plain rejection.
            providedBytes = Convert.FromHexString(provided);
        }
        catch (FormatException)
        {
            return false;
        }

        // A SHA-256 HMAC is 32 bytes, so only 64 hex digits pass. FixedTimeEquals then compares
        // the bytes in a time that does not depend on where they first differ.
        if (providedBytes.Length != expected.Length)
            return false;

        return CryptographicOperations.FixedTimeEquals(expected, providedBytes);
    }

    public async Task PersistEventsAsync(int storeId, string rawBody)
    {
        // Empty input and malformed JSON are dropped without storing or logging anything.
        if (string.IsNullOrWhiteSpace(rawBody))
            return;

        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(rawBody);
        }
        catch (JsonException)
        {
            return;
        }

        using (document)
        {
            var root = document.RootElement;
            // A missing "object" property is treated as "instagram". One object type serves every
            // entry's platform, event id and stored Type.
            var objectType = root.TryGetProperty("object", out var objProp) ? objProp.GetString() : "instagram";
            Domain.SocialPlatform platform = ResolvePlatform(objectType);

            if (!root.TryGetProperty("entry", out var entries) || entries.ValueKind != JsonValueKind.Array)
                return;

            foreach (var entry in entries.EnumerateArray())
            {
                var entryId = entry.TryGetProperty("id", out var idProp) ? idProp.GetString() : null;
                var entryTimeUtc = ReadEntryTimeUtc(entry);

                // Surface bad metadata without dropping valid webhooks.
                if (entryTimeUtc is null && entry.TryGetProperty("time", out var timeProp))
                {
                    // This warning gets its own trace id, separate from the one stored on the
                    // event later.
                    await _eventLogService.LogAsync(
                        storeId,
                        _eventLogService.GenerateTraceId(),
                        SocialEventLogLevel.Warning,
                        step: "webhook_received",
                        message: "Webhook entry.time present but unparseable; processing without replay window.",
                        context: new { EntryId = entryId, RawTime = timeProp.ToString() });
                }

                // Readable times more than ten minutes old are skipped without a log. Entries with
                // no usable time continue, and so does a time ahead of the server clock, because
                // its age is negative.
                if (entryTimeUtc is not null && (DateTime.UtcNow - entryTimeUtc.Value) > ReplayWindow)
                    continue;

                // EventId spans storeId + object-type scope + entry id + time + payload — see BuildEventId.
                var eventId = BuildEventId(storeId, objectType, entryId, entry);
                var alreadyExists = await _eventRepository.Table.AnyAsync(existing => existing.EventId == eventId && existing.StoreId == storeId);
                if (alreadyExists)
                    continue;

                // The entry id is matched as the account's external id. With no match, the event
                // is still stored with a null SocialAccountId.
                var account = await _accountService.GetByExternalIdAsync(storeId, entryId);

                var traceId = _eventLogService.GenerateTraceId();
                // RawJson holds only this entry, not the whole payload.
                var inboundEvent = new InstagramEvent
                {
                    EventId = eventId,
                    Type = objectType,
                    Platform = platform,
                    SocialAccountId = account?.Id,
                    RawJson = entry.GetRawText(),
                    StatusId = (int)InstagramEventStatus.Received,
                    TraceId = traceId,
                    ReceivedOnUtc = DateTime.UtcNow,
                    StoreId = storeId
                };

                await _eventRepository.InsertAsync(inboundEvent, false);

                await _eventLogService.LogAsync(
                    storeId,
                    traceId,
                    SocialEventLogLevel.Info,
                    step: "webhook_received",
                    message: $"Stored webhook event '{eventId}' for {platform}.",
                    context: new { ObjectType = objectType, EntryId = entryId, MatchedAccount = account != null },
                    socialAccountId: account?.Id,
                    statusId: (int)InstagramEventStatus.Received);
            }
        }
    }
}
