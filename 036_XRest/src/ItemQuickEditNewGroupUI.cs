/*
 * Creates one new item group from a description, with an optional parent. LoadItemGroups fills the
 * combo with every group from ItemGroupProvider as (Id, IdParent, Description) nodes, and the
 * checkbox switches whether the combo can be used. OK requires a non-empty description and then
 * runs SaveItemGroup, which saves under the provider's next suggested Id, announces the new group,
 * reads it back, and adds it to GlobalVars.GlobalListItemGroups. Any exception during saving shows
 * an error and leaves the form open. On success, CurrentItemGroup holds the stored group and
 * Response is Ok.
 */
namespace XRest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Gtk;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    public class ItemQuickEditNewGroupUI : CommonFormUI
    {
        /// <summary>
        /// The combo item groups.
        /// </summary>
        private ComboBoxXD comboItemGroup;
        private ItemGroupProvider _itemGroupProvider;
        private List<ItemGroupBE> _itemGroupsList;

        private CheckButton checkHasParent;
        private EntryXD entryDescription;

        /// <summary>
        /// This stays null until SaveItemGroup reads the new group back, so it is set only when
        /// Response is Ok.
        /// </summary>
        public ItemGroupBE CurrentItemGroup;

        public ItemQuickEditNewGroupUI(Gtk.Window parent)
            : base(parent, 400, 250, "ItemQuickEditNewGroupUI", Language.Translate(4138))
        {
            this._itemGroupProvider = new ItemGroupProvider();
            this.Initialize(FormType.OkCancelForm, true);
            this.MyBuild();
            this.LoadItemGroups();
        }

        public void MyBuild()
        {
            VBox vBox = new VBox();
            HBox qbHorizontal = new HBox();
            HBox boxDescription = new HBox();

            this.checkHasParent = this.GetNewCheckBox(Language.Translate(73), 100, true, false);
            // The combo's Sensitive value follows the checkbox, and the combo starts disabled on
            // the next lines.
            this.checkHasParent.Toggled += (a, b) =>
                {
                    if (this.checkHasParent.Active)
                    {
                        this.comboItemGroup.Sensitive = true;
                    }
                    else
                    {
                        this.comboItemGroup.Sensitive = false;
                    }
                };

            this.comboItemGroup = this.GetNewComboXD(200);
            this.comboItemGroup.Sensitive = false;
            qbHorizontal.PackStart(this.checkHasParent, false, false, 6);
            qbHorizontal.PackStart(this.comboItemGroup, false, false, 6);
            vBox.PackStart(qbHorizontal, false, false, 6);

            Label lblDescription = this.GetNewLabel(Language.Translate(72) + ":", 100, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            this.entryDescription = this.GetNewEntryText(string.Empty, 200, 30, true);
            boxDescription.PackStart(lblDescription, false, false, 6);
            boxDescription.PackStart(this.entryDescription, false, false, 6);
            vBox.PackStart(boxDescription, false, false, 6);

            this.Content.PackStart(vBox, false, false, 6);

            this.FormButtonExit.Clicked += (a) => 
                {
                    // Cancel the operation
                    this.Response = MessageDG.MessageResponse.Cancel;
                    this.Destroy();
                };

            this.FormButtonOK.Clicked += (a) => 
                {
                    // Only an empty or null description is refused, so a description of spaces is
                    // accepted.
                    if (string.IsNullOrEmpty(this.entryDescription.Text))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4145));
                        return;
                    }

                    // Any exception from SaveItemGroup, including its own read-back check, ends
                    // here. The form stays open with no response set.
                    try
                    {
                        this.SaveItemGroup();
                        this.Response = MessageDG.MessageResponse.Ok;
                        this.Destroy();
                    }
                    catch (Exception)
                    {
                        MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14392));
                    }
                };
        }

        public void LoadItemGroups()
        {
            List<Node> source = new List<Node>();
            this._itemGroupsList = new List<ItemGroupBE>();
            var noMenuGroup = new ItemGroupBE();
            noMenuGroup.Id = 0;
            noMenuGroup.Description = " ";

            // GetAll replaces the empty list created above. If it returns null, source stays empty
            // and the combo shows no entries.
            this._itemGroupsList = this._itemGroupProvider.GetAll();
            if (this._itemGroupsList != null)
            {
                source = this._itemGroupsList.Select(o => new Node(o.Id, o.IdParent, o.Description)).ToList();
            }

            this.comboItemGroup.ModifyList(source);
            // -1 leaves no group selected.
            this.comboItemGroup.Active = -1;
        }

        public void SaveItemGroup()
        {
            var current = new ItemGroupBE();

            // A parent is set only when the checkbox is ticked and a combo entry is chosen;
            // otherwise IdParent keeps its default value.
            if (this.comboItemGroup.Active >= 0 && this.checkHasParent.Active)
            {
                current.IdParent = this.comboItemGroup.Active;
            }

            // The Id comes from the provider before Save, so the read-back below can look up the
            // group by that Id.
            current.Id = this._itemGroupProvider.GetNextSugestedId();
            current.Description = this.entryDescription.Text;
            this._itemGroupProvider.Save(current, true);

            // Other parts of the program are notified of the creation only after Save returns
            // without an exception.
            DataOperationsManager.OnCreate(current);

            // The group is read back so that CurrentItemGroup is the stored version. A null result
            // throws, and the OK handler reports it.
            this.CurrentItemGroup = this._itemGroupProvider.Get(current.Id);
            if (this.CurrentItemGroup == null)
            {
                throw new Exception(Language.Translate(32346));
            }

            // The global list gains the group only after the read-back succeeds.
            GlobalVars.GlobalListItemGroups.Add(this.CurrentItemGroup);
        }
    }
}
