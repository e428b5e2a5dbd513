using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Authorization
{
    /// <summary>
    /// Decides whether a user may move money through a business account: the account's user list
    /// (UserPermissions, a JSON list of user ids; empty or absent means every user) must name the
    /// user, and an account with a password must have it given through the requester.
    /// </summary>
    public class BusinessAccountAuthorizer
    {
        private readonly IBusinessAccountPasswordRequester _passwordRequester;

        public BusinessAccountAuthorizer(IBusinessAccountPasswordRequester passwordRequester)
        {
            _passwordRequester = passwordRequester;
        }

        public bool AuthorizeUserToAccessAccount(UserBE user, BusinessAccount account)
        {
            if (account == null)
                return false;

            if (!string.IsNullOrWhiteSpace(account.UserPermissions))
            {
                var allowedUsers = JsonConvert.DeserializeObject<List<string>>(account.UserPermissions);
                if (allowedUsers != null && allowedUsers.Count > 0 && (user == null || !allowedUsers.Contains(user.Id.ToString())))
                    return false;
            }

            if (!string.IsNullOrEmpty(account.Password))
                return _passwordRequester != null && _passwordRequester.RequestPassword(account);

            return true;
        }
    }
}
