using System;
using System.Text;

/// <summary>
/// Turns settings and tokens into Base64 cipher text and back, with AES under a constant key.
/// </summary>
internal static class Encryptor
{
    private const string SettingsKey = "<SETTINGS_ENCRYPTION_KEY>";

    internal static string Encrypt(string text)
    {
        return Convert.ToBase64String(FileCopier.Encrypt(Encoding.UTF8.GetBytes(text), SettingsKey));
    }

    internal static string Decrypt(string cipherText)
    {
        return Encoding.UTF8.GetString(FileCopier.Transform(Convert.FromBase64String(cipherText), SettingsKey, false));
    }
}
