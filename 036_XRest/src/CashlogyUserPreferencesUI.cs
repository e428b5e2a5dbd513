/*
 * Lets an operator choose an employee and tick which Cashlogy operations that employee is allowed
 * to see, then writes the result to the global Cashlogy permissions config. The constructor fills
 * the combo from the global employee list, keeping a map from combo index to employee id, and
 * loads the first employee's stored flags into twelve check buttons. Each combo change first
 * stores the ticks on screen under the previous employee, then shows the new employee's flags, or
 * all unticked if none are stored. currentUserId carries the previous id between these calls. Save
 * stores the on-screen ticks once more, publishes the dictionary to the global config, persists it
 * and closes the window.
 */
using System;
using Gtk;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.PosDevices;

namespace XRest
{
    /// <summary>
    /// Modal, undecorated top-level window that edits one permission set per employee and shows one
    /// employee at a time.
    /// </summary>
    public class CashlogyUserPreferencesUI : Gtk.Window
    {

        public Window _parent;

        private VBox mainVbox;
        /// <summary>
        /// Combo positions are the same indexes used as keys in ComboIndexToUserIdDictionary, so
        /// the selected position is turned into an employee id through that map.
        /// </summary>
        private ComboBoxXD comboUsers;
        private CheckButton checkStatus;
        private CheckButton checkAddChange;
        private CheckButton checkAddChange1Cent;
        private CheckButton checkWithdrawCash;
        private CheckButton checkCollectStacker;
        private CheckButton checkCompleteEmpty;
        private CheckButton checkGiveChange;
        private CheckButton checkCloseTill;
        private CheckButton checkLog;
        private CheckButton checkSetToZero;
        private CheckButton checkStatistics;
        private CheckButton checkMaintenance;

        private XDctrButtonWT buttonSave;
        private XDctrButtonWT buttonExit;

        /// <summary>
        /// One name per employee, in the same order as GlobalListEmployee, so a combo position and
        /// a map key always refer to the same employee.
        /// </summary>
        private string[] userNames;
        /// <summary>
        /// Id of the employee whose flags are currently shown. ComboUsers_Changed relies on this
        /// still holding the previous selection when it runs, so it must only be updated after the
        /// on-screen ticks have been stored.
        /// </summary>
        private int currentUserId;
        /// <summary>
        /// Used only by Save, to write the global Cashlogy permissions config.
        /// </summary>
        private RalnoRa.Data.ConfigProvider ConfigProvider = new RalnoRa.Data.ConfigProvider();
        /// <summary>
        /// Maps a combo position to an employee id. For example, if GlobalListEmployee holds ids 7
        /// and 3 in that order, position 1 maps to id 3.
        /// </summary>
        private Dictionary<int, int> ComboIndexToUserIdDictionary = new Dictionary<int, int>();
        /// <summary>
        /// This is a copy of the dictionary held by the global config, so every Add or assignment
        /// below stays local to this dialog until Save puts it into the global config.
        /// </summary>
        private Dictionary<int, CashlogyPermissions> permissions = new Dictionary<int, CashlogyPermissions>(GlobalVars.GlobalCashlogyPermissionsConfig.UserPermissions);

        /// <summary>
        /// Builds the layout, fills the employee combo and shows the first employee's stored flags.
        /// The window has no title bar, so it is closed through the Save and Exit buttons.
        /// </summary>
        public CashlogyUserPreferencesUI(Gtk.Window parentWindow) : base(Gtk.WindowType.Toplevel)
        {
            _parent = parentWindow;
            this.TransientFor = parentWindow;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Name = "CashlogyUserPreferencesUI";
            this.Title = "Cashlogy User Preferences";
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.BorderWidth = 3;
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(500);
            this.HeightRequest = ViewUtils.scaleHeight(600);
            this.AllowGrow = false;

            // The coloured Fixed background and the VBox placed at its origin share the same
            // scaled 500 by 600 size.
            Fixed backgroundFixed = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(backgroundFixed, ViewUtils.scale(500), ViewUtils.scaleHeight(600));
            this.Add(backgroundFixed);

            //mainVbox
            mainVbox = new VBox();
            mainVbox.WidthRequest = ViewUtils.scale(500);
            mainVbox.HeightRequest = ViewUtils.scaleHeight(600);
            mainVbox.BorderWidth = 20;
            backgroundFixed.Put(mainVbox, 0, 0);

            // One slot per employee. The lookup of the selected position further down needs at
            // least one employee in the list.
            userNames = new string[GlobalVars.GlobalListEmployee.Count];

            for (int i = 0; i < GlobalVars.GlobalListEmployee.Count; i++)
            {
                this.ComboIndexToUserIdDictionary.Add(i, GlobalVars.GlobalListEmployee[i].Id);
                this.userNames[i] = GlobalVars.GlobalListEmployee[i].Name;
            }

            comboUsers = new ComboBoxXD(userNames);
            mainVbox.PackStart(comboUsers, false, false, 5);

            // The initial selection is set before Changed is subscribed. Otherwise the handler
            // would run with currentUserId still 0 and would store the unticked boxes under that
            // id.
            comboUsers.Active = 0;
            comboUsers.Changed += ComboUsers_Changed;

            //checkbox
            checkStatus = new Gtk.CheckButton(Language.Translate(1107));
            SkinUtilsUI.Font.SetLabelFont((Label)checkStatus.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkStatus.Children[0]);
            mainVbox.PackStart(checkStatus, false, false, 5);

            checkAddChange = new Gtk.CheckButton(Language.Translate(1108));
            SkinUtilsUI.Font.SetLabelFont((Label)checkAddChange.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkAddChange.Children[0]);
            mainVbox.PackStart(checkAddChange, false, false, 5);

            checkAddChange1Cent = new Gtk.CheckButton(Language.Translate(1109));
            SkinUtilsUI.Font.SetLabelFont((Label)checkAddChange1Cent.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkAddChange1Cent.Children[0]);
            mainVbox.PackStart(checkAddChange1Cent, false, false, 5);

            checkWithdrawCash = new Gtk.CheckButton(Language.Translate(1110));
            SkinUtilsUI.Font.SetLabelFont((Label)checkWithdrawCash.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkWithdrawCash.Children[0]);
            mainVbox.PackStart(checkWithdrawCash, false, false, 5);

            checkCollectStacker = new Gtk.CheckButton(Language.Translate(1111));
            SkinUtilsUI.Font.SetLabelFont((Label)checkCollectStacker.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkCollectStacker.Children[0]);
            mainVbox.PackStart(checkCollectStacker, false, false, 5);

            checkCompleteEmpty = new Gtk.CheckButton(Language.Translate(1112));
            SkinUtilsUI.Font.SetLabelFont((Label)checkCompleteEmpty.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkCompleteEmpty.Children[0]);
            mainVbox.PackStart(checkCompleteEmpty, false, false, 5);

            checkGiveChange = new Gtk.CheckButton(Language.Translate(1113));
            SkinUtilsUI.Font.SetLabelFont((Label)checkGiveChange.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkGiveChange.Children[0]);
            mainVbox.PackStart(checkGiveChange, false, false, 5);

            checkCloseTill = new Gtk.CheckButton(Language.Translate(1114));
            SkinUtilsUI.Font.SetLabelFont((Label)checkCloseTill.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkCloseTill.Children[0]);
            mainVbox.PackStart(checkCloseTill, false, false, 5);

            checkLog = new Gtk.CheckButton(Language.Translate(1115));
            SkinUtilsUI.Font.SetLabelFont((Label)checkLog.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkLog.Children[0]);
            mainVbox.PackStart(checkLog, false, false, 5);

            checkSetToZero = new Gtk.CheckButton(Language.Translate(1116));
            SkinUtilsUI.Font.SetLabelFont((Label)checkSetToZero.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkSetToZero.Children[0]);
            mainVbox.PackStart(checkSetToZero, false, false, 5);

            checkStatistics = new Gtk.CheckButton(Language.Translate(1117));
            SkinUtilsUI.Font.SetLabelFont((Label)checkStatistics.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkStatistics.Children[0]);
            mainVbox.PackStart(checkStatistics, false, false, 5);

            checkMaintenance = new Gtk.CheckButton(Language.Translate(1118));
            SkinUtilsUI.Font.SetLabelFont((Label)checkMaintenance.Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)checkMaintenance.Children[0]);
            mainVbox.PackStart(checkMaintenance, false, false, 5);

            // Both buttons are packed from the end, so Save sits at the right edge with Exit to
            // its left. Packing the box with PackEnd puts the row at the bottom of the window.
            HBox buttonBox = new HBox(false, 0);
            buttonSave = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
            buttonSave.HeightRequest = ViewUtils.scaleHeight(50);
            buttonSave.ButtonClicked += ButtonSave_ButtonClicked;
            buttonBox.PackEnd(buttonSave, false, false, 0);

            buttonExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Exit);
            buttonExit.HeightRequest = ViewUtils.scaleHeight(50);
            buttonExit.ButtonClicked += ButtonExit_ButtonClicked;
            buttonBox.PackEnd(buttonExit, false, false, 5);

            mainVbox.PackEnd(buttonBox, false, false, 5);

            // Position 0 was selected above, so this is the first employee's id.
            this.currentUserId = ComboIndexToUserIdDictionary[comboUsers.Active];

            // With no stored entry, the boxes keep their default unticked state.
            if (permissions.ContainsKey(currentUserId))
            {
                checkStatus.Active = permissions[currentUserId].ShowStatus;
                checkAddChange.Active = permissions[currentUserId].ShowAddChange;
                checkAddChange1Cent.Active = permissions[currentUserId].ShowAddChange1Cent;
                checkWithdrawCash.Active = permissions[currentUserId].ShowWithdrawCash;
                checkCollectStacker.Active = permissions[currentUserId].ShowCollectStacker;
                checkCompleteEmpty.Active = permissions[currentUserId].ShowCompleteEmpty;
                checkGiveChange.Active = permissions[currentUserId].ShowGiveChange;
                checkCloseTill.Active = permissions[currentUserId].ShowCloseTill;
                checkLog.Active = permissions[currentUserId].ShowLog;
                checkSetToZero.Active = permissions[currentUserId].ShowSetToZero;
                checkStatistics.Active = permissions[currentUserId].ShowStatistics;
                checkMaintenance.Active = permissions[currentUserId].ShowMaintenance;
            }

            this.ShowAll();

        }



        /// <summary>
        /// Runs after the combo already shows the new position. currentUserId still names the
        /// previous employee, so the current ticks are stored under that id before they are
        /// replaced. For example, moving from id 7 to id 3 stores the ticks under 7, sets
        /// currentUserId to 3, then loads the flags for 3 or clears all boxes.
        /// </summary>
        private void ComboUsers_Changed(object sender, EventArgs e)
        {
            // Snapshot of all twelve boxes, built as a new object rather than editing an existing
            // entry.
            CashlogyPermissions currentPermissions = new CashlogyPermissions();
            currentPermissions.ShowStatus = checkStatus.Active;
            currentPermissions.ShowAddChange = checkAddChange.Active;
            currentPermissions.ShowAddChange1Cent = checkAddChange1Cent.Active;
            currentPermissions.ShowWithdrawCash = checkWithdrawCash.Active;
            currentPermissions.ShowCollectStacker = checkCollectStacker.Active;
            currentPermissions.ShowCompleteEmpty = checkCompleteEmpty.Active;
            currentPermissions.ShowGiveChange = checkGiveChange.Active;
            currentPermissions.ShowCloseTill = checkCloseTill.Active;
            currentPermissions.ShowLog = checkLog.Active;
            currentPermissions.ShowSetToZero = checkSetToZero.Active;
            currentPermissions.ShowStatistics = checkStatistics.Active;
            currentPermissions.ShowMaintenance = checkMaintenance.Active;

            // Add and index assignment together ensure there is exactly one entry per id, whether
            // or not the employee had flags before.
            if (!permissions.ContainsKey(currentUserId))
            {
                permissions.Add(currentUserId, currentPermissions);
            }
            else
            {
                permissions[currentUserId] = currentPermissions;
            }

            // Only now does currentUserId move to the newly selected employee.
            this.currentUserId = ComboIndexToUserIdDictionary[comboUsers.Active];
            if (permissions.ContainsKey(currentUserId))
            {
                checkStatus.Active = permissions[currentUserId].ShowStatus;
                checkAddChange.Active = permissions[currentUserId].ShowAddChange;
                checkAddChange1Cent.Active = permissions[currentUserId].ShowAddChange1Cent;
                checkWithdrawCash.Active = permissions[currentUserId].ShowWithdrawCash;
                checkCollectStacker.Active = permissions[currentUserId].ShowCollectStacker;
                checkCompleteEmpty.Active = permissions[currentUserId].ShowCompleteEmpty;
                checkGiveChange.Active = permissions[currentUserId].ShowGiveChange;
                checkCloseTill.Active = permissions[currentUserId].ShowCloseTill;
                checkLog.Active = permissions[currentUserId].ShowLog;
                checkSetToZero.Active = permissions[currentUserId].ShowSetToZero;
                checkStatistics.Active = permissions[currentUserId].ShowStatistics;
                checkMaintenance.Active = permissions[currentUserId].ShowMaintenance;
            }
            else
            {
                checkStatus.Active = false;
                checkAddChange.Active = false;
                checkAddChange1Cent.Active = false;
                checkWithdrawCash.Active = false;
                checkCollectStacker.Active = false;
                checkCompleteEmpty.Active = false;
                checkGiveChange.Active = false;
                checkCloseTill.Active = false;
                checkLog.Active = false;
                checkSetToZero.Active = false;
                checkStatistics.Active = false;
                checkMaintenance.Active = false;
            }


        }

        /// <summary>
        /// Closes without saving to disk; ticks stored by switching employees are discarded with
        /// the local copy.
        /// </summary>
        private void ButtonExit_ButtonClicked(object sender, EventArgs args)
        {
            this.Destroy();
        }

        /// <summary>
        /// The employee on screen has not yet been stored by ComboUsers_Changed, so their ticks are
        /// captured here first. Then the whole dictionary, including entries stored during earlier
        /// switches, is made global and written to disk before the window closes.
        /// </summary>
        private void ButtonSave_ButtonClicked(object sender, EventArgs args)
        {
            CashlogyPermissions currentPermissions = new CashlogyPermissions();
            currentPermissions.ShowStatus = checkStatus.Active;
            currentPermissions.ShowAddChange = checkAddChange.Active;
            currentPermissions.ShowAddChange1Cent = checkAddChange1Cent.Active;
            currentPermissions.ShowWithdrawCash = checkWithdrawCash.Active;
            currentPermissions.ShowCollectStacker = checkCollectStacker.Active;
            currentPermissions.ShowCompleteEmpty = checkCompleteEmpty.Active;
            currentPermissions.ShowGiveChange = checkGiveChange.Active;
            currentPermissions.ShowCloseTill = checkCloseTill.Active;
            currentPermissions.ShowLog = checkLog.Active;
            currentPermissions.ShowSetToZero = checkSetToZero.Active;
            currentPermissions.ShowStatistics = checkStatistics.Active;
            currentPermissions.ShowMaintenance = checkMaintenance.Active;

            if (!permissions.ContainsKey(currentUserId))
            {
                permissions.Add(currentUserId, currentPermissions);
            }
            else
            {
                permissions[currentUserId] = currentPermissions;
            }

            // permissions is a local copy, so this assignment makes the edits live in the global
            // config.
            GlobalVars.GlobalCashlogyPermissionsConfig.UserPermissions = permissions;
            // Persists the global config object, which now holds the edited dictionary.
            this.ConfigProvider.Save(GlobalVars.GlobalCashlogyPermissionsConfig);
            this.Destroy();
        }
    }
}
