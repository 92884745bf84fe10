/*
 * Static shortcuts to one shared UserAppDataFolderProvider, so callers get the data, image and
 * text folders and section file paths without creating a provider.
 */
namespace TabCommon;

/// <summary>
/// The app's folders, as <see cref="UserAppDataFolderProvider"/> provides them.
/// </summary>
public static class Files
{
    private static readonly IFolderProvider FolderProvider = new UserAppDataFolderProvider();

    public static string DataFolder => FolderProvider.DataFolder;

    public static string ImageFolder => FolderProvider.ImageFolder;

    public static string TextFolder => FolderProvider.TextFolder;

    public static string SectionsFilePath(string alias) => FolderProvider.SectionsFilePath(alias);
}
