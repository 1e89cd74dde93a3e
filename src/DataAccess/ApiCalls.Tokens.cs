using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using BralaNex.Utility;

namespace BralaNex.DataAccess;

public partial class ApiCalls
{
    /// <summary>
    /// Salt for deriving the keys from the key text, so the same text always gives the same keys.
    /// </summary>
    private static readonly byte[] TokenKeySalt = Encoding.UTF8.GetBytes("BralaNex.ApiCalls.RefreshToken");

    /// <summary>
    /// The current access token, for requests made outside this client.
    /// </summary>
    internal string AccessToken => _accessToken;

    /// <summary>
    /// Fills the signed-in user from the account the server answered and saves it in the settings.
    /// </summary>
    private static void FillUser(CurrentUser user, JToken account)
    {
        user.UserId = (Guid?)account?["Id"] ?? Guid.Empty;
        user.UserName = $"{account?["Firstname"]} {account?["Lastname"]}".Trim();
        user.UserEmail = (string)account?["Email"];
        user.IsAdmin = (bool?)account?["Admin"] ?? false;
        user.IsManager = (bool?)account?["Manager"] ?? false;
        user.IsVentOfficer = (bool?)account?["VentOfficer"] ?? false;
        user.IsShiftSupervisor = (bool?)account?["ShiftSupervisor"] ?? false;
        user.IsViewer = (bool?)account?["Viewer"] ?? false;
        user.LoggedIn = true;
        user.SaveUserInfoToUserSettings();
    }

    /// <summary>
    /// Encrypts a token with AES under keys derived from the key text; the result carries its IV and
    /// a MAC, so it can only be read back with the same key text.
    /// </summary>
    internal static string EncryptToken(string plainText, string key)
    {
        DeriveTokenKeys(key, out byte[] aesKey, out byte[] macKey);
        using var aes = Aes.Create();
        aes.Key = aesKey;
        aes.GenerateIV();
        byte[] plain = Encoding.UTF8.GetBytes(plainText);
        byte[] cipher;
        using (var encryptor = aes.CreateEncryptor())
            cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);

        byte[] body = aes.IV.Concat(cipher).ToArray();
        using var hmac = new HMACSHA256(macKey);
        return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
    }

    /// <summary>
    /// Reverses EncryptToken; throws CryptographicException when the key text differs or the
    /// data was changed.
    /// </summary>
    internal static string DecryptToken(string encryptedText, string key)
    {
        DeriveTokenKeys(key, out byte[] aesKey, out byte[] macKey);
        byte[] data = Convert.FromBase64String(encryptedText);
        if (data.Length < 16 + 32)
            throw new CryptographicException("The stored token is too short.");

        byte[] body = data.Take(data.Length - 32).ToArray();
        byte[] mac = data.Skip(data.Length - 32).ToArray();
        using (var hmac = new HMACSHA256(macKey))
        {
            if (!hmac.ComputeHash(body).SequenceEqual(mac))
                throw new CryptographicException("The stored token does not belong to this user and machine.");
        }

        using var aes = Aes.Create();
        aes.Key = aesKey;
        aes.IV = body.Take(16).ToArray();
        using var decryptor = aes.CreateDecryptor();
        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, 16, body.Length - 16));
    }

    private static void DeriveTokenKeys(string key, out byte[] aesKey, out byte[] macKey)
    {
        using var derive = new Rfc2898DeriveBytes(key ?? "", TokenKeySalt, 10000);
        aesKey = derive.GetBytes(32);
        macKey = derive.GetBytes(32);
    }
}
