using System.Collections.Concurrent;
using TabCommon.Helper;

namespace TabCommon;

/// <summary>
/// Parsed display configurations, kept per Base64 JSON config string.
/// </summary>
public static class Cache
{
    private static readonly ConcurrentDictionary<string, DisplayConfig> m_displayConfigs = new ConcurrentDictionary<string, DisplayConfig>();

    /// <summary>
    /// Null when the string is no Base64 JSON config; that result is not kept.
    /// </summary>
    public static DisplayConfig? getDisplayConfig(string _configStr)
    {
        if (string.IsNullOrEmpty(_configStr))
            return null;
        if (m_displayConfigs.TryGetValue(_configStr, out DisplayConfig config))
            return config;

        try
        {
            config = JsonHelper.ConvertAndValidate<DisplayConfig>(_configStr.FromBase64(), out bool valid);
            if (!valid || config == null)
                return null;
        }
        catch (FormatException)
        {
            return null;
        }
        return m_displayConfigs.GetOrAdd(_configStr, config);
    }
}
