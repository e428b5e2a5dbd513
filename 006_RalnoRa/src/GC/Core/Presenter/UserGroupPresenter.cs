using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The user groups with their permissions (UsersGroups, usersactionsconfig) through UserGroupProvider, and the
    /// list the group screen steps through (read once, read again after a save or a delete).
    /// </summary>
    public class UserGroupPresenter : PresenterBase<UserGroupBE>
    {
        private readonly UserGroupProvider _provider = new UserGroupProvider();
        private List<UserGroupBE> _groups;

        private List<UserGroupBE> Groups
        {
            get { return _groups ?? (_groups = _provider.GetAll()); }
        }

        public override List<UserGroupBE> GetEntityList(bool LoadFullData = false)
        {
            return Groups;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override UserGroupBE GetEntity<K>(K id)
        {
            return id is UserGroupBE group ? group : GetUserGroup(Convert.ToInt32(id));
        }

        /// <summary>The group with this id, with its permissions, or null.</summary>
        public UserGroupBE GetUserGroup(int id)
        {
            return _provider.Get(id);
        }

        /// <summary>The group at this place of the list.</summary>
        public UserGroupBE Get(int index)
        {
            return index >= 0 && index < Groups.Count ? Groups[index] : null;
        }

        /// <summary>The place of the group in the list (-1 when it is not there).</summary>
        public int GetUserGroupIndex(UserGroupBE group)
        {
            return group == null ? -1 : Groups.FindIndex(x => x.Id == group.Id);
        }

        /// <summary>The place of the last group of the list (-1 when there is none).</summary>
        public int LastUserGroupIndex
        {
            get { return Groups.Count - 1; }
        }

        public override bool Save(UserGroupBE value, bool isNew)
        {
            bool saved = _provider.Save(value, isNew);
            _groups = null;
            return saved;
        }

        public override bool Delete(UserGroupBE value)
        {
            bool deleted = _provider.Delete(value);
            _groups = null;
            return deleted;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((UserGroupBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((UserGroupBE)value);
        }
    }
}
