/*
 * Encrypts strings with AES in CBC mode to base64 text and back. SetKey must run first: it hashes
 * the key string's UTF-8 bytes and uses the 32-byte SHA-256 digest as an AES-256 key and the
 * 16-byte MD5 digest as the IV for every call. Decrypt logs any failure, such as bad base64 or
 * padding, and returns an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// AES cipher for the program's own saved files: key and IV derived from the key string, base64 text.
public static class CEnc
{
    private static byte[] s_key;
    private static byte[] s_iv;

    public static void SetKey(string key)
    {
        byte[] k = Encoding.UTF8.GetBytes(key);
        s_key = SHA256.HashData(k);
        s_iv = MD5.HashData(k);
    }

    public static string Encrypt(string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = s_key;
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(aes.EncryptCbc(data, s_iv));
        }
    }

    public static string Decrypt(string text)
    {
        try
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), s_iv));
            }
        }
        catch (Exception e)
        {
            _l.e("Decrypt error:" + e.Message);
            return "";
        }
    }
}
