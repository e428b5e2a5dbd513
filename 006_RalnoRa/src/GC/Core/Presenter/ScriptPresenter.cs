using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The users' scripts, each kept through ConfigHelper under its Id: those the current user may
    /// see (everyone's, their own, their group's), stored, deleted, compiled and run by the core's
    /// ScriptHost.
    /// </summary>
    public class ScriptPresenter : PresenterBase<Script>
    {
        public override List<Script> GetEntityList(bool LoadFullData = false)
        {
            var user = SystemSettings.CurrentUser;
            return ConfigHelper.GetAll<Script>().Where(x => x != null && (x.PermissionType == PermissionTypes.AllUsers
                || (x.PermissionType == PermissionTypes.CurrenUser && x.UserId == user.Id)
                || (x.PermissionType == PermissionTypes.UserGroups && AssetsGroupsPermissionsProvider.GetGroups(x.Id.ToString()).Any(g => g.Id == user.GroupId)))).ToList();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(Script value, bool isNew)
        {
            ConfigHelper.Save(value.Id.ToString(), value);
            return true;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((Script)value, isNew);
        }

        public override bool Delete(Script value)
        {
            AssetsGroupsPermissionsProvider.Delete(value.Id.ToString());
            return ConfigHelper.Delete<Script>(value.Id.ToString());
        }

        public override bool Delete(object value)
        {
            return Delete((Script)value);
        }

        /// <summary>"OK" when the script compiles, else the compiler's messages.</summary>
        public string TestScript(Script script)
        {
            return script == null ? string.Empty : new ScriptHost().Compile(script.ScriptData);
        }

        public void ExecuteScript(Script script)
        {
            new ScriptHost().StartScript(script.ScriptData);
        }
    }
}
