/*
 * Builds the list of employees who may use a business account and writes the checked choices back
 * to it. Construction reads the account's UserPermissions, a JSON array of employee ids stored as
 * strings, marks each employee found in it, and leaves the account owner out of the list. The Save
 * command turns the checked rows back into such an array, replaces the account's value and raises
 * ConfigUsersChanged; it does not persist anything itself.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.ViewModel
{
    public class ConfigUsersViewModel : BindableBase
    {
        private readonly BusinessAccount _businessAccount;
        public List<UserDetails> UserCollection { get; set; }
        public UserDetails UserSelected { get; set; }
        public List<Column> UserColumns { get; set; }

        public event EventHandler ConfigUsersChanged;

        public ICommand<CommandParameter> SaveCommand { get; set; }

        public ConfigUsersViewModel(BusinessAccount businessAccount)
        {
            _businessAccount = businessAccount;
            InitializeMain();
        }

        private void InitializeMain()
        {
            // The collection is built before the columns and the command, and RaiseAll at the end
            // tells the view to read it.
            UserCollection = UserPermissionsGenerate();
            UserColumns = new List<Column>
            {
                new Column("HasAccess", "")
                {
                    PropertyType = typeof(Boolean)
                },
                new Column("Name", Language.Translate(1056), true)
                {
                    PropertyType = typeof(String)
                }
            };
            SaveCommand = new DelegateCommand<CommandParameter>("SaveCommand", parameter => SaveConfigUsers());
            RaiseAll();
        }

        /// <summary>
        /// A null UserPermissions leaves the parsed list empty, so every employee starts unchecked.
        /// Ids are compared as strings: with ["3","7"] stored, the employee with Id 7 gets
        /// HasAccess true and the one with Id 5 gets false.
        /// </summary>
        private List<UserDetails> UserPermissionsGenerate()
        {
            List<String> userPermissions = new List<String>();
            List<UserDetails> userDetailCollection = new List<UserDetails>();
            if (_businessAccount.UserPermissions != null)
            {
                userPermissions = JsonConvert.DeserializeObject<List<string>>(_businessAccount.UserPermissions);
            }

            foreach (UserBE user in GlobalVars.GlobalListEmployee)
            {
                // The owner never appears in the list, so an owner id stored in UserPermissions is
                // dropped on the next save.
                if (_businessAccount.AccountOwner != user.Id)
                {
                    userDetailCollection.Add(
                        new UserDetails
                        {
                            Id = user.Id,
                            HasAccess = userPermissions.Contains(user.Id.ToString()),
                            Name = user.Name,
                        }
                    );
                }
            }
            return userDetailCollection;
        }

        public void RaiseAll()
        {
            RaisePropertyChanged("UserCollection");
            RaisePropertyChanged("UserSelected");
        }

        private void SaveConfigUsers()
        {
            // Only checked rows are kept; unchecking everyone stores an empty JSON array, not
            // null.
            List<String> userPermissions = UserCollection.Where(x => x.HasAccess == true).Select(x => x.Id.ToString()).ToList();
            _businessAccount.UserPermissions = JsonConvert.SerializeObject(userPermissions);
            ConfigUsersChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// An employee as the business account's user list shows it: whether he may use the account.
    /// </summary>
    public class UserDetails
    {
        public int Id { get; set; }
        public bool HasAccess { get; set; }
        public string Name { get; set; }
    }
}
