/*
 * Small form for creating or renaming a user group, built on CommonFormUI's database-object
 * layout. A null group argument means a new group; otherwise the given object is edited in place.
 * Save writes the name through a UserGroupProvider, and Delete removes the group after a
 * confirmation. Each of them closes the form only when the provider call succeeds.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Resources;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace XRest
{
    public class UserGroupEditUI : CommonFormUI
    {
        private UserGroupProvider _userGroupProvider;

        private UserGroupBE _currentUserGroup;

        private EntryXD entryGroupName;

        private bool _isNew;
		private bool _isDeleteEnabled;
        public UserGroupEditUI(Gtk.Window parent, UserGroupBE userGroup = null,  bool isDeleteEnabled = true) :
            base(parent, 480, 200, "XRest.UserGroupUI", Language.Translate(14189))
        {
            // The provider works on a Clone() of Db.CurrentDatabase rather than on the shared
            // instance.
            _userGroupProvider = new UserGroupProvider(Db.CurrentDatabase.Clone());

			_isDeleteEnabled = isDeleteEnabled;

            if (userGroup == null)
            {
                _currentUserGroup = new UserGroupBE();

                _isNew = true;
            }
			else
			{
				_currentUserGroup = userGroup;

				_isNew = false;
			}
			MyBuild();
        }

        public void MyBuild()
        {
            Initialize(FormType.DbObjectForm, true);

            HBox hboxgroupName = new HBox();

            entryGroupName = GetNewEntryText(_currentUserGroup.Description, -1, 40, false);

            hboxgroupName.PackStart(entryGroupName, true, true, 0);

            Content.PackStart(hboxgroupName, true, true, 0);

            // The New button is always removed. Delete is also removed for a new group, or when
            // the caller turned deletion off.
            FormHBoxButtons.Remove(FormButtonNew);

            if (_isNew || !_isDeleteEnabled)
            {
                FormHBoxButtons.Remove(FormButtonDelete);
            }
        }

        public override void FormButtonDelete_Clicked(XDctrButtonWT button)
        {
            // A new group has nothing stored to delete.
            if (_isNew)
            {
                return;
            }

            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(824) + "?") == MessageDG.MessageResponse.No)
            {
                return;
            }

            // A thrown exception counts the same as Delete returning false: both show the error
            // and keep the form open.
            bool ok;
            try
            {
                ok = _userGroupProvider.Delete(_currentUserGroup);
            }
            catch (Exception )
            {
                ok = false;
            }

            if (!ok)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(37738));
                return;

            }
            Destroy();
        }

        public override void FormButtonSave_Clicked(XDctrButtonWT button)
        {
            // The IsNullOrWhiteSpace test alone decides the outcome: empty and whitespace-only
            // names are rejected with a warning.
            if (!string.IsNullOrEmpty(entryGroupName.Text) && !string.IsNullOrWhiteSpace(entryGroupName.Text))
            {
                // The name is written to the group object before saving, so the caller's object
                // holds it even if Save throws.
                _currentUserGroup.Description = entryGroupName.Text;

                var ok = false;

                try
                {
                    _userGroupProvider.Save(_currentUserGroup, _isNew);

                    ok = true;
                }
                catch (Exception )
                {
                    ok = false;
                }

                if (ok)
                {
                    Destroy();
                }
                else
                {
                    MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(37738));
                }
            }
            else
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(823));

            }
        }
    }
}
