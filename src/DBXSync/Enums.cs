using System;

namespace DBXSync
{
    /// <summary>
    /// Specifies what type of entry this is with Dropbox.
    /// </summary>
    public enum DropboxEntryType
    {
        /// <summary>
        /// This is an file.
        /// </summary>
        File,
        /// <summary>
        /// This is a folder/directory.
        /// </summary>
        Folder,
        /// <summary>
        /// This item has been deleted.
        /// </summary>
        Deleted
    }

    /// <summary>
    /// Specifies how an entry has changed.
    /// </summary>
    [Serializable]
    public enum EntryChangeType
    {
        /// <summary>
        /// The entry was created.
        /// </summary>
        Created,
        /// <summary>
        /// The entry was modified.
        /// </summary>
        Modified,
        /// <summary>
        /// The entry was removed.
        /// </summary>
        Removed
    }
}
