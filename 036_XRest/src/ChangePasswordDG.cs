/*
 * A password-change dialog for one user entity. The constructor keeps the user and parent, builds
 * its own layout with three masked entries, and disables the current-password entry when the user
 * has no stored password. Enter on the physical keyboard and Enter on the on-screen keyboard both
 * move focus from current to new to copy, and from the copy they trigger the OK handler. OK runs
 * the validation checks in order, then stores an SHA1 hash of the new password, saves through
 * UserProvider, passes the entity to DataOperationsManager, responds Ok and destroys the dialog.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Framework;
using Gtk;

namespace XRest
{
    public class ChangePasswordDG : Gtk.Dialog
    {
        #region Private Variables
        /// <summary>
        /// Kept so the success message can be parented to the calling window, because this dialog
        /// destroys itself right after showing it.
        /// </summary>
        Gtk.Window parent;

        /// <summary>
        /// Edited in place and saved on OK. Its Password holds a hash, and an empty value means no
        /// current password is checked.
        /// </summary>
        UserBE userBE;

        /// <summary>
        /// Computed once from the scale helpers so that the window size request, the Fixed
        /// background and the main VBox all use the same dimensions.
        /// </summary>
        int windowWidth = RalnoRa.Utils.ViewUtils.scale(400);
        int windowheight = RalnoRa.Utils.ViewUtils.scaleHeight(276);

        EntryXD entryCurrentPassword;
        EntryXD entryNewPassword;
        EntryXD entryNewPasswordCopy;
        Gtk.Label lbUserName;
        Gtk.Label label1;
        Gtk.Label label2;
        Gtk.Label label3;

        XDctrButtonWT buttonCancel;
        XDctrButtonWT buttonOk;
        #endregion

        #region Contructor

        /// <summary>
        /// ChangePassword constructor
        /// </summary>
        /// <param name="user">User business entity</param>
        /// <param name="title">Dialog title</param>
        /// <param name="parent">Parent window</param>
        /// <param name="flags">Dialog Flag</param>
        /// <param name="button_data">Buttons</param>
        public ChangePasswordDG(UserBE user, string title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data)
            : base(title, parent, flags, button_data)
        {
            this.parent = parent;
            
            // Must be assigned before MyBuild, which reads Name for the user label.
            this.userBE = user;

            this.MyBuild();

            // With no stored password the current-password entry is disabled and its text stays
            // empty, and OnButtonOkClicked skips the hash comparison in that case.
            if (string.IsNullOrEmpty(this.userBE.Password)) { this.entryCurrentPassword.Sensitive = false; }
            else { this.entryCurrentPassword.Sensitive = true; }

            this.ShowAll();

            // Hooked after ShowAll. OnKeyRelease only acts on Return or keypad Enter.
            this.KeyReleaseEvent += OnKeyRelease;
        }

        private void MyBuild()
        {
            this.Remove(this.VBox);

            this.Decorated = false;
            this.Title = RalnoRa.Utils.Localization.Language.Translate(5015);
            this.WindowPosition = Gtk.WindowPosition.Center;
            this.SetSizeRequest(this.windowWidth, windowheight);

            // CONTAINER-FIXED MAIN
            Gtk.Fixed fx_main = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, windowWidth, windowheight);
            this.Add(fx_main);

            // LAYOUT-VBOX MAIN
            Gtk.VBox vbox_main = new Gtk.VBox(false, 10);
            vbox_main.WidthRequest = this.windowWidth;
            vbox_main.HeightRequest = this.windowheight;
            // BorderWidth is unsigned, so the scaled int is cast.
            vbox_main.BorderWidth = (uint)RalnoRa.Utils.ViewUtils.scaleHeight(15);
            fx_main.Put(vbox_main, 0, 0);

            // LABEL NAME USER
            this.lbUserName = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(6006) + ": " + this.userBE.Name);
            this.lbUserName.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(this.lbUserName);
            vbox_main.PackStart(this.lbUserName, false, false, 0);

            // ROW 1
            Gtk.HBox hBox_1 = new Gtk.HBox(false, 6);
            vbox_main.PackStart(hBox_1, false, false, 0);

            // LABEL CURRENT PASSWORD
            this.label1 = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(15042));
            this.label1.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            this.label1.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(this.label1);
            hBox_1.PackStart(this.label1, false, false, 0);

            // ENTRY CURRENT PASSWORD
            this.entryCurrentPassword = new EntryXD();
            this.entryCurrentPassword.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            // Visibility false masks the typed characters. The same applies to the other two
            // entries.
            this.entryCurrentPassword.Visibility = false;
            hBox_1.PackStart(this.entryCurrentPassword, true, true, 0);

            // ROW 2
            Gtk.HBox hBox_2 = new Gtk.HBox(false, 6);
            vbox_main.PackStart(hBox_2, false, false, 0);

            // LABEL NEW PASSWORD
            this.label2 = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(15043));
            this.label2.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            this.label2.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(this.label2);
            hBox_2.PackStart(this.label2, false, false, 0);

            // ENTRY NEW PASSWORD
            this.entryNewPassword = new EntryXD();
            this.entryNewPassword.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            this.entryNewPassword.Visibility = false;
            hBox_2.PackStart(this.entryNewPassword, true, true, 0);

            // ROW 3
            Gtk.HBox hBox_3 = new Gtk.HBox(false, 6);
            vbox_main.PackStart(hBox_3, false, false, 0);

            // LABEL COPY NEW PASSWORD
            this.label3 = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(15041));
            this.label3.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            this.label3.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(this.label3);
            hBox_3.PackStart(this.label3, false, false, 0);

            // ENTRY COPY NEW PASSWORD
            this.entryNewPasswordCopy = new EntryXD();
            this.entryNewPasswordCopy.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            this.entryNewPasswordCopy.Visibility = false;
            hBox_3.PackStart(this.entryNewPasswordCopy, true, true, 0);

            // FUNCION-KEYBOARD & OKAY & CANCEL
            Gtk.HBox hbox_footer = new Gtk.HBox(false, 6);
            // PackEnd keeps the footer at the bottom of the VBox whatever height the rows above
            // take.
            vbox_main.PackEnd(hbox_footer, false, false, 0);

            // BUTTON OK
            this.buttonOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
            this.buttonOk.Clicked += OnButtonOkClicked;
            this.buttonOk.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            // Buttons packed with PackEnd line up from the right, so OK ends up rightmost with
            // Cancel to its left, and the keyboard button packed with PackStart sits on the left.
            hbox_footer.PackEnd(this.buttonOk, false, false, 0);

            // BUTTON CANCEL
            this.buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
            this.buttonCancel.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            this.buttonCancel.Clicked += OnButtonCancelClicked;
            hbox_footer.PackEnd(this.buttonCancel, false, false, 0);


            // BUTTON KEYBOARD
            XDctrButtonWT buttonKeyBoard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            buttonKeyBoard.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
            buttonKeyBoard.Clicked += OnKeyboardClicked;
            hbox_footer.PackStart(buttonKeyBoard, false, false, 0);

        }


        /// <summary>
        /// Opens the on-screen keyboard for whichever of the three entries has focus, passing the
        /// field by ref. If none of them has focus, nothing happens. The keyboard's Enter follows
        /// the same chain as OnKeyRelease, and the last step calls OK with a null sender, which the
        /// handler never reads.
        /// </summary>
        protected void OnKeyboardClicked(XDctrButtonWT button)
        {
            try
            {
                if (this.entryCurrentPassword.HasFocus)
                {
                    KeyboardWT keyboard = new KeyboardWT(this, ref this.entryCurrentPassword, true);
                    keyboard.OnEnterKeyPress += delegate { this.Focus = this.entryNewPassword; };
                }
                else if (this.entryNewPassword.HasFocus)
                {
                    KeyboardWT keyboard = new KeyboardWT(this, ref this.entryNewPassword, true);
                    keyboard.OnEnterKeyPress += delegate { this.Focus = this.entryNewPasswordCopy; };
                }
                else if (this.entryNewPasswordCopy.HasFocus)
                {
                    KeyboardWT keyboard = new KeyboardWT(this, ref this.entryNewPasswordCopy, true);
                    keyboard.OnEnterKeyPress += delegate { OnButtonOkClicked(null); };
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
        }


        #endregion

        #region Event-Methods

        /// <summary>
        /// Every failed check shows an error on this dialog and returns with the entity unchanged.
        /// Example: with no stored password and new and copy both "abc", check one passes, check
        /// two is skipped, check three compares "" with "abc", check four passes, and the save
        /// runs.
        /// </summary>
        protected void OnButtonOkClicked(XDctrButtonWT sender)
        {
            if (this.entryNewPassword.Text != this.entryNewPasswordCopy.Text)
            {
                MessageDG.ShowError(this, "", RalnoRa.Utils.Localization.Language.Translate(15036));
                return;
            }

            // Only runs when a hash is stored. The typed current password is hashed with SHA1 and
            // compared as a string with the stored value.
            if (!string.IsNullOrEmpty(this.userBE.Password) && Hash.GetHash(this.entryCurrentPassword.Text, RalnoRa.Utils.Hash.HashType.SHA1) != this.userBE.Password)
            {
                MessageDG.ShowError(this, "", RalnoRa.Utils.Localization.Language.Translate(15037));
                return;
            }

            if (this.entryCurrentPassword.Text == this.entryNewPassword.Text)
            {
                MessageDG.ShowError(this, "", RalnoRa.Utils.Localization.Language.Translate(15038));
                return;
            }

            if (string.IsNullOrEmpty(this.entryNewPassword.Text) || string.IsNullOrEmpty(this.entryNewPasswordCopy.Text))
            {
                MessageDG.ShowError(this, "", RalnoRa.Utils.Localization.Language.Translate(2451));
                return;
            }

            MessageDG.ShowSuccess(this.parent, "", RalnoRa.Utils.Localization.Language.Translate(15039));

            this.userBE.Password = Hash.GetHash(this.entryNewPassword.Text, RalnoRa.Utils.Hash.HashType.SHA1);
            // Cleared to 0 together with the new hash so that both values go into the same Save
            // call.
            this.userBE.ChangePassword = 0;

            var provider = new UserProvider();
            provider.Save(this.userBE, false);

            DataOperationsManager.OnUpdate(this.userBE);

            // Respond comes before Destroy so that a caller waiting on Run receives Ok.
            this.Respond(ResponseType.Ok);
            this.Destroy();
            return;
        }

        protected void OnButtonCancelClicked(XDctrButtonWT sender)
        {
            this.Respond(ResponseType.Cancel);
            this.Destroy();
            return;
        }

        /// <summary>
        /// Return and keypad Enter are treated alike. Any exception from the OK path is logged here
        /// rather than propagated.
        /// </summary>
        protected void OnKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
        {
            try
            {
                if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                {
                    if (this.entryCurrentPassword.HasFocus)
                    {
                        this.Focus = entryNewPassword;
                    }
                    else if (this.entryNewPassword.HasFocus)
                    {
                        this.Focus = entryNewPasswordCopy;
                    }
                    else if (this.entryNewPasswordCopy.HasFocus)
                    {
                        this.OnButtonOkClicked(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        #endregion
    }
}
