using System.Security.Cryptography;
using System.Text;

namespace TabCommon;

/// <summary>
/// Identity of this device, supplied by the host through <see cref="IIDProvider"/>.
/// </summary>
public static class ID
{
    private static IIDProvider m_idProvider;

    public static void SetIDProvider(IIDProvider _idProvider)
    {
        m_idProvider = _idProvider;
    }

    public static string TabID => m_idProvider?.GetID();

    /// <summary>
    /// Six digit code that registers this device at the box. Derived from TabID, so it stays the
    /// same for the device.
    /// </summary>
    public static string LoginCode
    {
        get
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(TabID ?? ""));
                return (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("D6");
            }
        }
    }
}
