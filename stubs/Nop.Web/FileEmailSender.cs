// Stand-in for nopCommerce's email sender: each message is written as a file under App_Data/mail/ instead of going to a mail server.
using System.Text;
using Nop.Core.Domain.Messages;
using Nop.Services.Messages;

namespace Nop.Web;

public class FileEmailSender : IEmailSender
{
    private readonly string _directory;

    public FileEmailSender(string directory)
    {
        _directory = directory;
    }

    public async Task SendEmailAsync(EmailAccount emailAccount, string subject, string body,
        string fromAddress, string fromName, string toAddress, string toName,
        string replyTo = null, string replyToName = null,
        IEnumerable<string> bcc = null, IEnumerable<string> cc = null,
        string attachmentFilePath = null, string attachmentFileName = null,
        int attachedDownloadId = 0, IDictionary<string, string> headers = null)
    {
        Directory.CreateDirectory(_directory);
        var message = new StringBuilder()
            .AppendLine($"From: {fromName} <{fromAddress}>")
            .AppendLine($"To: {toName} <{toAddress}>")
            .AppendLine($"Subject: {subject}")
            .AppendLine()
            .AppendLine(body);
        var path = Path.Combine(_directory, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
        await File.WriteAllTextAsync(path, message.ToString());
    }
}
