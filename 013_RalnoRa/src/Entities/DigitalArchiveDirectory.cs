using System;

namespace RalnoRa.Entities
{
    /// <summary>Who sees a folder of the digital archive (DigitalArchiveDirectory.PermissionType).</summary>
    public static class DigitalArchivePermissionType
    {
        public const int AllUsers = 0;
        public const int Owner = 1;
        public const int SelectedGroups = 2;
    }

    /// <summary>
    /// A folder of the digital archive (DigitalArchiveDirectory table): the files of an item, a
    /// document or a payment are filed under it.
    /// </summary>
    public class DigitalArchiveDirectory
    {
        public int Id { get; set; }

        /// <summary>
        /// The guid that names the folder on disk and ties it to its owner (document, payment).
        /// </summary>
        public Guid FolderIdentifier { get; set; }

        public string Name { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// The id of the parent folder; 0 for a root folder.
        /// </summary>
        public int IdParent { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// The kind of object whose files the folder holds (ItemBE, a document type, ...).
        /// </summary>
        public Type Type { get; set; }

        public int CreationUserId { get; set; }

        public int PermissionType { get; set; }

        /// <summary>
        /// A folder the program makes for itself (not one made by the user).
        /// </summary>
        public bool SystemFolder { get; set; }

        /// <summary>
        /// Built in memory for a document being edited and not stored yet.
        /// </summary>
        public bool InMemory { get; set; }

        /// <summary>The folder's node is open in the archive's tree.</summary>
        public bool IsExpanded { get; set; }

        public DigitalArchiveDirectory Clone()
        {
            return (DigitalArchiveDirectory)MemberwiseClone();
        }
    }
}
