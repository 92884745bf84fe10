using System.Security.Cryptography;
using System.Text;

namespace TabCommon.Helper;

public static class Extensions
{
    /// <summary>
    /// Base64 to UTF-8 text.
    /// </summary>
    public static string FromBase64(this string _base64)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(_base64));
    }

    /// <summary>
    /// UTF-8 text to Base64.
    /// </summary>
    public static string ToBase64(this string _text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(_text));
    }

    /// <summary>
    /// SHA-256 of the file's content as lower-case hex.
    /// </summary>
    public static string GetHashSHA256(this FileInfo _file)
    {
        using (var sha = SHA256.Create())
        using (var stream = _file.OpenRead())
        {
            return ToHex(sha.ComputeHash(stream));
        }
    }

    /// <summary>
    /// SHA-1 of the bytes as lower-case hex.
    /// </summary>
    public static string GetHashSHA1(this byte[] _data)
    {
        using (var sha = SHA1.Create())
        {
            return ToHex(sha.ComputeHash(_data));
        }
    }

    private static string ToHex(byte[] _hash)
    {
        return BitConverter.ToString(_hash).Replace("-", "").ToLowerInvariant();
    }
}
