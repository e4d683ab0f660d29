namespace XFSenseUI.XFItems
{
    /// <summary>
    /// Constiutes a CF XF File Browser item type.
    /// </summary>
    public enum FileBrowserItemType
    {
        /// <summary>
        /// UpOneLevel marks the entry that leads to the parent directory.
        /// </summary>
        Directory,
        File,
        UpOneLevel
    }
}
