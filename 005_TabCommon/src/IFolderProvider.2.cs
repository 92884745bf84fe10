namespace TabCommon {
    /// <summary>
    /// Folder locations supplied by the host. AppSettings reads DataFolder.
    /// </summary>
    public interface IFolderProvider {
        string DataFolder { get; }
        string ImageFolder { get; }
        string SectionsFolder { get; }
        string TextFolder { get; }
        string SectionsFilePath(string alias);
    }
}
