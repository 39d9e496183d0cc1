/*
 * Exposes the public Instagram webhook endpoint for the store serving the request. A GET answers
 * the subscription verification handshake, and a POST receives event payloads. Plain HTTP is
 * refused and bodies are capped at 1,000,000 bytes. A POST body is checked against its
 * X-Hub-Signature-256 header before IInstagramWebhookService persists it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Services;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Public;

/// <summary>
/// Rate limited by the plugin's named policy; Index skips antiforgery validation because the caller
/// is external.
/// </summary>
[EnableRateLimiting(InstagramAutomationDefaults.WebhookRateLimitPolicyName)]
public class InstagramWebhookController : Controller
{
    private const long MAX_WEBHOOK_BODY_BYTES = 1000000L;

    private readonly IInstagramWebhookService _webhookService;
    private readonly IStoreContext _storeContext;

    public InstagramWebhookController(
        IInstagramWebhookService webhookService,
        IStoreContext storeContext)
    {
        _webhookService = webhookService;
        _storeContext = storeContext;
    }

    [HttpGet]
    [HttpPost]
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(MAX_WEBHOOK_BODY_BYTES)]
    public async Task<IActionResult> Index()
    {
        // A non-HTTPS request gets 403 before the GET or POST dispatch.
        if (!Request.IsHttps)
            return StatusCode(StatusCodes.Status403Forbidden);

        if (HttpMethods.IsGet(Request.Method))
            return await VerifyAsync();

        return await HandleAsync();
    }

    private async Task<IActionResult> VerifyAsync()
    {
        var mode = Request.Query["hub.mode"].ToString();
        var verifyToken = Request.Query["hub.verify_token"].ToString();
        var challenge = Request.Query["hub.challenge"].ToString();

        // The store comes from the current request, not from an admin store scope.
        var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
        var response = await _webhookService.VerifySubscriptionAsync(
            storeId,
            mode,
            verifyToken,
            challenge);

        // A null from the service means verification was rejected and gets 403; otherwise the
        // returned text is sent as the body.
        if (response is null)
            return StatusCode(StatusCodes.Status403Forbidden);

        return Content(response);
    }

    private async Task<IActionResult> HandleAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var storeId = store.Id;

        // A declared oversize body is rejected before any reading. Example: Content-Length
        // 1,200,000 returns 413 at once. A missing Content-Length does not match the pattern and
        // falls through to the stream cap.
        if (Request.ContentLength is > MAX_WEBHOOK_BODY_BYTES)
            return StatusCode(StatusCodes.Status413PayloadTooLarge);

        byte[] rawBody;
        await using (var memory = new MemoryStream())
        {
            using (var limited = new LimitedStream(Request.Body, MAX_WEBHOOK_BODY_BYTES))
            {
                try
                {
                    // The body is read through LimitedStream with the same cap, and an
                    // InvalidOperationException during the copy is answered with 413.
                    await limited.CopyToAsync(memory);
                }
                catch (InvalidOperationException)
                {
                    return StatusCode(StatusCodes.Status413PayloadTooLarge);
                }

                rawBody = memory.ToArray();
            }
        }

        // The signature is checked against the raw bytes, before decoding, so exactly the bytes
        // that were sent are verified. An invalid signature gets 403 and nothing is persisted.
        var signatureHeader = Request.Headers["X-Hub-Signature-256"].ToString();
        if (!await _webhookService.IsValidSignatureAsync(storeId, rawBody, signatureHeader))
            return StatusCode(StatusCodes.Status403Forbidden);

        // The body is decoded as UTF-8 only after the signature has been accepted.
        var rawJson = Encoding.UTF8.GetString(rawBody);
        await _webhookService.PersistEventsAsync(storeId, rawJson);

        return Ok();
    }
}
