namespace TabCommon;

/// <summary>
/// Provides the userfolder for the app to store and load config, images and texts
/// </summary>
public interface IFolderProvider
{
    /// <summary>
    /// Abruf des Pfades für die DataFolder
    /// </summary>
    string DataFolder { get; }
    /// <summary>
    /// Abruf des Pfades für die ImageFolder
    /// </summary>
    string ImageFolder { get; }
    /// <summary>
    /// Abruf des Pfades für die TextFolder
    /// </summary>
    string TextFolder { get; }
    /// <summary>
    /// Abruf des Pfades für die SectionsFolder
    /// </summary>
    string SectionsFolder { get; }
    
    /// <summary>
    /// alias is combined with the path as given, so an absolute alias or one containing ".." leads
    /// outside SectionsFolder.
    /// </summary>
    string SectionsFilePath(string alias);
}

/// <summary>
/// Provides the user app-data folder via SpecialFolder.LocalApplicationData
/// </summary>
public class UserAppDataFolderProvider : IFolderProvider
{
    /// <summary>
    /// Each read of this property checks the folder and creates it if missing, so the path returned
    /// always exists.
    /// </summary>
    public string DataFolder
    {
        get
        {
            var _path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "IRAS-Display");

            if (!Directory.Exists(_path))
                Directory.CreateDirectory(_path);

            return _path;
        }
    }
    public string ImageFolder
    {
        get
        {
            // Reads DataFolder, so the parent folder is created first.
            var _path = Path.Combine(DataFolder, "Img");
            if (!Directory.Exists(_path))
                Directory.CreateDirectory(_path);

            return _path;
        }
    }

    public string TextFolder
    {
        get
        {
            var _path = Path.Combine(DataFolder, "Text");
            if (!Directory.Exists(_path))
                Directory.CreateDirectory(_path);

            return _path;
        }
    }

    public string SectionsFolder
    {
        get
        {
            var _path = Path.Combine(DataFolder, "Sections");
            if (!Directory.Exists(_path))
                Directory.CreateDirectory(_path);

            return _path;
        }
    }

    public string SectionsFilePath(string alias)
    {
        return Path.Combine(SectionsFolder, alias);
    }
}
