/*
 * Receives Telegram Bot API webhook POSTs without login and hands the raw update text to the
 * approval webhook service for the current store. Plain HTTP gets 403. Every other exit answers
 * 200 OK, whether the update was handled or dropped. Checks run in a fixed order: scheme, then the
 * per-store secret header, then the declared length, then a capped read of the body. The body is
 * read only after the secret has matched.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using System.Text;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Public;

[AllowAnonymous]
[EnableRateLimiting(InstagramAutomationDefaults.WebhookRateLimitPolicyName)]
public class InstagramTelegramWebhookController : Controller
{
    /// <summary>
    /// One cap of 256,000 bytes is enforced three ways: the RequestSizeLimit attribute, the
    /// Content-Length check, and the LimitedStream wrapper.
    /// </summary>
    private const long MAX_WEBHOOK_BODY_BYTES = 256_000;
    private const string SECRET_TOKEN_HEADER = "X-Telegram-Bot-Api-Secret-Token";

    private readonly IStoreContext _storeContext;
    private readonly ITelegramApprovalWebhookService _telegramApprovalWebhookService;

    public InstagramTelegramWebhookController(
        IStoreContext storeContext,
        ITelegramApprovalWebhookService telegramApprovalWebhookService)
    {
        _storeContext = storeContext;
        _telegramApprovalWebhookService = telegramApprovalWebhookService;
    }

    [HttpPost]
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(MAX_WEBHOOK_BODY_BYTES)]
    public async Task<IActionResult> Index()
    {
        if (!Request.IsHttps)
            return StatusCode(StatusCodes.Status403Forbidden);

        var store = await _storeContext.GetCurrentStoreAsync();
        var providedSecret = Request.Headers[SECRET_TOKEN_HEADER].ToString();
        // The secret is looked up by store id, so each store validates against its own value; a
        // missing header yields an empty string here.
        if (!await _telegramApprovalWebhookService.IsValidSecretAsync(store.Id, providedSecret))
            return Ok();

        // Only a declared length can be checked up front; a request without Content-Length reaches
        // the capped read below.
        if (Request.ContentLength.HasValue && Request.ContentLength.Value > MAX_WEBHOOK_BODY_BYTES)
            return Ok();

        string body;
        await using (var memory = new MemoryStream())
        {
            using (var limited = new LimitedStream(Request.Body, MAX_WEBHOOK_BODY_BYTES))
            {
                try
                {
                    await limited.CopyToAsync(memory);
                }
                catch (InvalidOperationException)
                {
                    return Ok();
                }
                // The bytes are decoded as UTF-8 only after the whole body has been buffered in
                // memory.
                body = Encoding.UTF8.GetString(memory.ToArray());
            }
        }

        await _telegramApprovalWebhookService.HandleUpdateAsync(store.Id, body);
        return Ok();
    }
}
