/*
 * Inbound webhook: answers subscription verification, checks the signature over the raw body
 * bytes, and stores the events in the body.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramWebhookService
{
    Task<string> VerifySubscriptionAsync(int storeId, string mode, string verifyToken, string challenge);

    Task<bool> IsValidSignatureAsync(int storeId, byte[] rawBody, string signatureHeader);

    Task PersistEventsAsync(int storeId, string rawBody);
}
