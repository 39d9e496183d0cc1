// Stand-in for nopCommerce's Nop.Services: the notifications shown on the next page, kept in TempData.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Nop.Services.Messages;

public record NotificationMessage(string Type, string Message);

public class NotificationService : INotificationService
{
    public const string TEMP_DATA_KEY = "nop.notifications";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    public void SuccessNotification(string message, bool encode = true) => Add("success", message, encode);

    public void WarningNotification(string message, bool encode = true) => Add("warning", message, encode);

    public void ErrorNotification(string message, bool encode = true) => Add("error", message, encode);

    /// <summary>
    /// Takes the waiting messages (reading TempData removes them after this request).
    /// </summary>
    public static IList<NotificationMessage> Take(ITempDataDictionary tempData)
    {
        return tempData[TEMP_DATA_KEY] is string json ? JsonSerializer.Deserialize<List<NotificationMessage>>(json) : [];
    }

    private void Add(string type, string message, bool encode)
    {
        var tempData = _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);
        var messages = tempData.Peek(TEMP_DATA_KEY) is string json ? JsonSerializer.Deserialize<List<NotificationMessage>>(json) : [];
        // The text is HTML-encoded here when it is queued; nopCommerce stores the encode flag with
        // the message and applies it when the notification is rendered.
        messages.Add(new NotificationMessage(type, encode ? WebUtility.HtmlEncode(message) : message));
        tempData[TEMP_DATA_KEY] = JsonSerializer.Serialize(messages);
    }
}
