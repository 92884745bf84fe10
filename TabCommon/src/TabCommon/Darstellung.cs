using Newtonsoft.Json;

namespace TabCommon;

/// <summary>
/// Darstellung (representation): a named <see cref="DisplayConfig"/>, stored on the box as Base64
/// JSON in ConfigStr.
/// </summary>
public class Darstellung
{
    private DisplayConfig? m_config;

    public int IDKey { get; set; }

    public string Alias { get; set; } = "";

    public string ConfigStr { get; set; } = "";

    /// <summary>
    /// Read from ConfigStr on first access (a copy, so edits leave the cache alone).
    /// </summary>
    [JsonIgnore]
    public DisplayConfig? Config
    {
        get => m_config ??= Cache.getDisplayConfig(ConfigStr)?.Clone();
        set => m_config = value;
    }
}
