// Stand-in for nopCommerce's Nop.Services: the encryption service (AES) and the security settings holding its key.
using System.Security.Cryptography;
using System.Text;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Security;

public class SecuritySettings : ISettings
{
    /// <summary>
    /// Gets or sets the platform's encryption key, set once by the setup.
    /// </summary>
    public string EncryptionKey { get; set; }
}

/// <summary>
/// AES-GCM: the cipher text is base64 of nonce, tag and encrypted bytes, so a value this service did
/// not encrypt with the same key fails authentication. <see cref="DecryptText"/> then returns an
/// empty string, which every caller treats as "no value".
/// </summary>
public class EncryptionService : IEncryptionService
{
    private const int NONCE_SIZE = 12;
    private const int TAG_SIZE = 16;

    private static readonly string _keySettingName =
        $"{nameof(SecuritySettings)}.{nameof(SecuritySettings.EncryptionKey)}".ToLowerInvariant();

    private readonly IRepository<Setting> _settingRepository;

    public EncryptionService(IRepository<Setting> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    public string EncryptText(string plainText, string encryptionPrivateKey = "")
    {
        if (string.IsNullOrEmpty(plainText))
            return plainText;

        var plain = Encoding.UTF8.GetBytes(plainText);
        var output = new byte[NONCE_SIZE + TAG_SIZE + plain.Length];
        var nonce = output.AsSpan(0, NONCE_SIZE);
        RandomNumberGenerator.Fill(nonce);

        using var aes = new AesGcm(GetKey(encryptionPrivateKey), TAG_SIZE);
        aes.Encrypt(nonce, plain, output.AsSpan(NONCE_SIZE + TAG_SIZE), output.AsSpan(NONCE_SIZE, TAG_SIZE));

        return Convert.ToBase64String(output);
    }

    public string DecryptText(string cipherText, string encryptionPrivateKey = "")
    {
        if (string.IsNullOrEmpty(cipherText))
            return cipherText;

        try
        {
            var input = Convert.FromBase64String(cipherText);
            var plain = new byte[input.Length - NONCE_SIZE - TAG_SIZE];

            using var aes = new AesGcm(GetKey(encryptionPrivateKey), TAG_SIZE);
            aes.Decrypt(input.AsSpan(0, NONCE_SIZE), input.AsSpan(NONCE_SIZE + TAG_SIZE), input.AsSpan(NONCE_SIZE, TAG_SIZE), plain);

            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception exception) when (exception is FormatException or OverflowException or ArgumentException
            or CryptographicException or InvalidOperationException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Derives the AES key from the given key, or from the platform's key when none is given.
    /// </summary>
    private byte[] GetKey(string encryptionPrivateKey)
    {
        var key = string.IsNullOrEmpty(encryptionPrivateKey)
            ? _settingRepository.Table.Where(setting => setting.Name == _keySettingName && setting.StoreId == 0)
                .Select(setting => setting.Value).FirstOrDefault()
            : encryptionPrivateKey;

        if (string.IsNullOrEmpty(key))
            throw new InvalidOperationException("No encryption key is stored; run the stand-in's setup first.");

        return SHA256.HashData(Encoding.UTF8.GetBytes(key));
    }
}
