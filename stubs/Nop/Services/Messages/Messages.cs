// Stand-in for nopCommerce's Nop.Services: the admin notification, email sender and email account interfaces.
using Nop.Core.Domain.Messages;

namespace Nop.Services.Messages;

/// <summary>
/// Notifications shown to the admin on the next page.
/// </summary>
public interface INotificationService
{
    /// <param name="encode">True to HTML-encode the message.</param>
    void SuccessNotification(string message, bool encode = true);

    /// <inheritdoc cref="SuccessNotification"/>
    void WarningNotification(string message, bool encode = true);

    /// <inheritdoc cref="SuccessNotification"/>
    void ErrorNotification(string message, bool encode = true);
}

public interface IEmailSender
{
    Task SendEmailAsync(EmailAccount emailAccount, string subject, string body,
        string fromAddress, string fromName, string toAddress, string toName,
        string replyTo = null, string replyToName = null,
        IEnumerable<string> bcc = null, IEnumerable<string> cc = null,
        string attachmentFilePath = null, string attachmentFileName = null,
        int attachedDownloadId = 0, IDictionary<string, string> headers = null);
}

public interface IEmailAccountService
{
    Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);

    Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
}
