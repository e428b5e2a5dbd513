/*
 * Resolves users by numeric id for lookup fields and lets the user choose one from a modal, paged
 * search grid over the global employee list. GetEntity accepts an int or a numeric string, looks
 * in the employee list and falls back to a provider created on first use. Find preselects the user
 * whose id text equals the typed text by saving its list position, which the grid's first expose
 * event turns into a page and row. The remaining helpers map between a user and its id and name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;

namespace XRest.Util.Presenters
{
    public class UserPresenter : PresenterBase<UserBE>, IEntityLookup<UserBE, int>
    {
        /// <summary>
        /// Index in the searched list of the user matching the typed id. Find sets it,
        /// SelectSearchString reduces it to an in-page row, and Find resets it to -1 after the
        /// dialog.
        /// </summary>
        private int _searchIndex;
        /// <summary>
        /// Created the first time a user is not found in the employee list.
        /// </summary>
        private UserProvider _provider;
        /// <summary>
        /// The list, save and delete overrides always return null or false; users are obtained
        /// through GetEntity and Find.
        /// </summary>
        public override List<UserBE> GetEntityList(bool LoadFullData = false)
        {
            return null;
        }

        public override bool Save(UserBE value, bool isNew)
        {
            return false;
        }

        public override bool Delete(UserBE value)
        {
            return false;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return null;
        }

        public override bool Save(object value, bool isNew)
        {
            return false;
        }

        public override bool Delete(object value)
        {
            return false;
        }

        public override UserBE GetEntity<K>(K id)
        {
            if (id != null)
            {
                int userId = 0;
                if (id is string)
                {
                    // A string that does not parse leaves userId at 0, so the method returns null;
                    // a key of any type other than string or int also stays 0.
                    int.TryParse(id.ToString(), out userId);
                }
                else if (id is int)
                {
                    userId = Convert.ToInt32(Convert.ChangeType(id, typeof(int)));
                }

                // Ids of zero or below are treated as no user and never reach the list or the
                // provider.
                if (userId > 0)
                {
                    UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == userId);

                    if (user == null)
                    {
                        if (_provider == null)
                            _provider = new UserProvider();

                        // The provider result is returned as is, including null.
                        user = _provider.Get(userId);
                    }

                    return user;
                }
            }

            return null;
        }
        
        public UserBE Find(string searchString, out int userId, out string name)
        {
            return Find(null, searchString, out userId, out name);
        }
        
        public UserBE Find(object parent, string searchString, out int userId, out string name)
        {
            return Find(parent, GlobalVars.GlobalListEmployee, searchString, out userId, out name);
        }
        
        /// <summary>
        /// Waits for the dialog to close. Example: typing "37" when user 37 is at index 412 opens
        /// page 2 with row 12 selected. Without OK, the outputs are 0 and null.
        /// </summary>
        public UserBE Find(object parent, List<UserBE> list, string searchString, out int userId, out string name)
        {
            UserBE item = null;
            var searchControl = new SearchEntityWT<UserBE>(list, false);
            // The typed text must equal the id's string form exactly, so "037" opens the grid
            // without a preselection.
            var _item = list.FirstOrDefault(x => x.Id.ToString() == searchString);

            if (_item != null)
            {
                _searchIndex = list.IndexOf(_item);
                // The handler jumps to the match during the dialog's first expose, while Run below
                // is active.
                searchControl.ExposeEvent += SelectSearchString;
            }

            var window = new CommonFormUI(parent as Gtk.Window, 800, 600, Localization.Language.Translate(10432), "") { Modal = true };

            window.Initialize(CommonFormUI.FormType.OkCancelForm, true);
            window.Content.PackStart(searchControl, true, true, 0);
            // Only OK copies the selected row out; destroying the window ends Run.
            window.FormButtonOK.Clicked += a =>
            {
                item = searchControl.DataGrid.GetSelectedDocument() as UserBE;

                window.Destroy();
            };

            window.ShowAll();
            window.Run();
            // Reset so the next Find cannot reuse this position.
            _searchIndex = -1;

            if (item != null)
            {
                userId = item.Id;
                name = item.Name;
                return item;
            }
            else
            {
                userId = 0;
                name = null;
                return null;
            }
        }
        
        public string GetDescription(ref int userId, out UserBE user)
        {
            // Lambdas cannot capture ref parameters, hence the local copy.
            var _userId = userId;

            // Searches only the global employee list, with no provider fallback; ids of zero or
            // below give null. The name, not a description field, is returned.
            if (_userId > 0)
            {
                user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _userId);
            }
            else
            {
                user = null;
            }

            if (user != null)
            {
                return user.Name;
            }
            else
            {
                return null;
            }
        }
        
        public void GetKeyAndDescription(UserBE user, out int id, out string name)
        {
            if (user != null)
            {
                id = user.Id;
                name = user.Name;
            }
            else
            {
                id = 0;
                name = null;
            }
        }

        /// <summary>
        /// Removes itself on the first expose, so the grid moves only once per Find.
        /// </summary>
        private void SelectSearchString(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (sender is SearchEntityWT<UserBE>)
                {
                    SearchEntityWT<UserBE> searchControl = (SearchEntityWT<UserBE>)sender;
                    searchControl.ExposeEvent -= SelectSearchString;
                    int index = 0;

                    // 200 rows per page: e.g. 412 becomes page 2, row 12, while 150 stays on page
                    // 0, row 150.
                    while (_searchIndex >= 200)
                    {
                        ++index;
                        _searchIndex = _searchIndex - 200;
                    }

                    searchControl.GotoPage(index);
                    searchControl.DataGrid.SelectedSourceRow = _searchIndex;
                }
            }
        }
    }
}
