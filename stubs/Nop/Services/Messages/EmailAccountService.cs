// Stand-in for nopCommerce's Nop.Services: the email account service, on the EmailAccount table.
using Nop.Core.Domain.Messages;
using Nop.Data;

namespace Nop.Services.Messages;

public class EmailAccountService : IEmailAccountService
{
    private readonly IRepository<EmailAccount> _emailAccountRepository;

    public EmailAccountService(IRepository<EmailAccount> emailAccountRepository)
    {
        _emailAccountRepository = emailAccountRepository;
    }

    public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => _emailAccountRepository.GetByIdAsync(emailAccountId);

    /// <summary>
    /// Reads the table on every call, unlike nopCommerce, which caches this list.
    /// </summary>
    public async Task<IList<EmailAccount>> GetAllEmailAccountsAsync()
    {
        return await _emailAccountRepository.Table.OrderBy(account => account.Id).ToListAsync();
    }
}
