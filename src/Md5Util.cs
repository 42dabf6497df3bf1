/*
 * Hashes the string's UTF-8 bytes with MD5 and returns the 32-character lowercase hex digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// MD5 as lowercase hex.
public static class Md5Util
{
    public static string GetFromString(string s)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
    }
}
