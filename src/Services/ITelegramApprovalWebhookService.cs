/*
 * Checks a per-store secret and handles a raw Telegram update body.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface ITelegramApprovalWebhookService
{
    Task<bool> IsValidSecretAsync(int storeId, string providedSecret);

    Task HandleUpdateAsync(int storeId, string rawBody);
}
