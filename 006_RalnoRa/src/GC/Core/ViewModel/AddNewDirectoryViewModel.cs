using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The folder dialog of the digital archive: a new folder under the one given (its caption,
    /// who sees it, and for SelectedGroups which user groups), or the folder given, edited. The
    /// archive screen stores it (DigitalArchiveViewModel.AddNewFolder / EditFolder).
    /// </summary>
    public class AddNewDirectoryViewModel : BindableBase
    {
        private readonly DigitalArchiveDirectory _parent;
        private readonly bool _isNew;

        public AddNewDirectoryViewModel(DigitalArchiveDirectory directory, bool isNew)
        {
            _isNew = isNew;
            if (isNew)
            {
                _parent = directory;
                DigitalArchiveDirectory = new DigitalArchiveDirectory { PermissionType = DigitalArchivePermissionType.AllUsers, IdParent = directory?.Id ?? 0, Type = directory?.Type };
            }
            else
                DigitalArchiveDirectory = directory;
        }

        public DigitalArchiveDirectory DigitalArchiveDirectory { get; }

        /// <summary>The user groups that may be chosen to see the folder.</summary>
        public List<UserGroupBE> Groups => new UserGroupProvider().GetAll() ?? new List<UserGroupBE>();

        public List<UserGroupBE> SelectedGroups { get; } = new List<UserGroupBE>();

        /// <summary>
        /// Readies the folder for the archive screen: its name is its caption; false, with a
        /// warning, when the parent already holds a folder of that name.
        /// </summary>
        public bool Save()
        {
            DigitalArchiveDirectory.Caption = DigitalArchiveDirectory.Caption.Trim();
            if (_isNew)
            {
                if (new DigitalArchiveDirectoryPresenter().VerifyIfExists(DigitalArchiveDirectory.Caption, _parent?.Id ?? 0, DigitalArchiveDirectory.Type))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41025), DigitalArchiveDirectory.Caption);
                    return false;
                }
                DigitalArchiveDirectory.Name = DigitalArchiveDirectory.Caption;
            }
            return true;
        }
    }
}
