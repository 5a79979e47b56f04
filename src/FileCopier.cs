using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class FileCopier
{
    /// <summary>
    /// Copies the files of folder whose names match pattern into target.
    /// </summary>
    internal static void CopyFiles(string folder, string target, bool overwrite, string pattern)
    {
        foreach (string file in Directory.GetFiles(folder, pattern))
        {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), overwrite);
        }
    }

    /// <summary>
    /// Returns data AES-encrypted with a key made from the SHA-256 of key, the IV first.
    /// </summary>
    internal static byte[] Encrypt(byte[] data, string key)
    {
        return Transform(data, key, true);
    }

    /// <summary>
    /// Encrypts as Encrypt does, or decrypts what it wrote.
    /// </summary>
    internal static byte[] Transform(byte[] data, string key, bool encrypt)
    {
        using (var sha = SHA256.Create())
        using (var aes = Aes.Create())
        {
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            int offset = encrypt ? 0 : aes.IV.Length;
            if (!encrypt)
            {
                aes.IV = data.Take(offset).ToArray();
            }
            using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
            {
                byte[] result = transform.TransformFinalBlock(data, offset, data.Length - offset);
                return encrypt ? aes.IV.Concat(result).ToArray() : result;
            }
        }
    }
}
