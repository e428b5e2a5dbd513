/*
 * Wraps DigitalArchiveDirectoryProvider for the folders of the digital archive. Listing and lookup
 * go through overloads that take a user id and a group id, while the parameterless listing returns
 * null. Folders flagged SystemFolder are never written: Save and UpdateNameAndCaption report
 * success for them without calling the provider. Write failures come back as false, and reads pass
 * provider results and exceptions straight through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    public class DigitalArchiveDirectoryPresenter : PresenterBase<DigitalArchiveDirectory>
    {
        private DigitalArchiveDirectoryProvider _provider = new DigitalArchiveDirectoryProvider();

        /// <summary>
        /// Returns null, so GetAll(bool) also yields null. Listing needs the user/group overloads
        /// further down.
        /// </summary>
        public override List<DigitalArchiveDirectory> GetEntityList(bool LoadFullData = false)
        {
            return null;
        }

        /// <summary>
        /// A system folder is reported as saved (true) even though nothing is written.
        /// </summary>
        public override bool Save(DigitalArchiveDirectory value, bool isNew)
        {
            if (value.SystemFolder)
                return true;

            try
            {
                return _provider.Save(value, isNew);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Edita o nome e caption da pasta.
        /// </summary>
        public bool UpdateNameAndCaption(DigitalArchiveDirectory directory)
        {
            // This method uses the same system-folder rule as Save, so callers cannot tell a
            // skipped update from a real one.
            if (directory.SystemFolder)
                return true;

            try
            {
                return _provider.UpdateNameAndCaption(directory);
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike Save, this does not check SystemFolder, so deleting a system folder is left to
        /// the provider.
        /// </summary>
        public override bool Delete(DigitalArchiveDirectory value)
        {
            try
            {
                if(_provider.Delete(value))
                    return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// Casts directly, so a value of the wrong type throws instead of returning false.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save((DigitalArchiveDirectory)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((DigitalArchiveDirectory)value);
        }

        public List<DigitalArchiveDirectory> GetAll(int userId, int groupId)
        {
            return _provider.GetAll(userId, groupId);
        }

        public List<DigitalArchiveDirectory> GetEntityListByType(Type type, int userId, int groupId)
        {
            return _provider.GetEntityListByType(type, userId, groupId);
        }

        public List<DigitalArchiveDirectory> GetEntityList(Type type, string KeyId, int userId, int groupId)
        {
            return _provider.GetEntityList(type, KeyId, userId, groupId);
        }

        public DigitalArchiveDirectory Get(int id)
        {
            return _provider.Get(id);
        }

        public DigitalArchiveDirectory Get(Guid folderIdentifier)
        {
            return _provider.Get(folderIdentifier);
        }

        /// <summary>
        /// The id comes from the provider's suggestion, and nothing here reserves it.
        /// </summary>
        public int GetNextFreeDigitalArchiveDirectory()
        {
            return _provider.GetNextSugestedId();
        }

        /// <summary>
        /// Asks the provider whether a folder with this name already exists under parent idParent
        /// for the given type.
        /// </summary>
        public bool VerifyIfExists(string name, int idParent, Type type)
        {
            return _provider.VerifyIfExists(name, idParent, type);
        }
    }
}
