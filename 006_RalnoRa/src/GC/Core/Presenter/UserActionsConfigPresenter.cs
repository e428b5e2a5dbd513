using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The permissions (actions) of the user groups, read through UserActionsConfigProvider; they are written and
    /// removed with their group (UserGroupPresenter, UserGroupProvider).
    /// </summary>
    public class UserActionsConfigPresenter
    {
        private readonly UserActionsConfigProvider _provider = new UserActionsConfigProvider();

        /// <summary>The actions of a group, by key.</summary>
        public Dictionary<string, UserActionConfigBE> GetUserActionConfigGroup(int groupId)
        {
            return _provider.GetUserActionConfigGroup(groupId);
        }
    }
}
