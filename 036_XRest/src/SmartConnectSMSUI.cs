/*
 * A Gtk OK/Cancel dialog that collects a password, an email and a phone number and hands them to
 * subscribers of OnDataEnter. The constructor seeds billing data either from the caller's object
 * or from SolroMex client fields. It then calls Initialize before MyBuild, which puts the rows
 * into Content. On OK, an empty password shows a warning and leaves the dialog open. Otherwise the
 * billing data is updated, the event is raised and the dialog is destroyed.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
    public class SmartConnectSMSUI : CommonFormUI
    {
        /// <summary>
        /// Scaled label width, shared by all three labels so their entries line up in one column.
        /// </summary>
        int _labelWidth = ViewUtils.scale(100);

        Entry _entryPassword;
        Entry _entryEmail;
        Entry _entryPhone;

        /// <summary>
        /// Initial password shown in the entry. It is never updated from user input.
        /// </summary>
        string _quamevelPassword;

        /// <summary>
        /// Edited in place on OK. When the caller supplies an object, that same object is changed.
        /// </summary>
        RalnoRa.Entities.BillingData _bData;

        public delegate void OnOkClick(string quamevelPassword, RalnoRa.Entities.BillingData bData);
        /// <summary>
        /// Raised only after the password check passes. With no subscriber the input is dropped,
        /// but the dialog still closes.
        /// </summary>
        public event OnOkClick OnDataEnter;

        public SmartConnectSMSUI(Gtk.Window parentForm, int formWidth, int formHeight, string formName, string formTitle,
                          string quamevelPassword, RalnoRa.Entities.BillingData bData)
            : base(parentForm, formWidth, formHeight, formName, formTitle)
        {
            _quamevelPassword = quamevelPassword;
            if (bData != null)
                _bData = bData;
            else
            {
                _bData = new RalnoRa.Entities.BillingData();
                _bData.Email = SolroMex.ClientEmail;
                _bData.PhoneNumber = SolroMex.ClientPhoneNumber;
                _bData.LicNumber = SolroMex.Number;
                _bData.Address = SolroMex.ClientAddress;
            }

            Initialize(CommonFormUI.FormType.OkCancelForm, true);
            MyBuild();
        }

        void MyBuild()
        {
            VBox vbox = new VBox();

            Label LabelPassword = new Label(Language.Translate(66));
            LabelPassword.WidthRequest = _labelWidth;
            LabelPassword.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(LabelPassword);

            _entryPassword = new Entry();
            // Starts masked; the eye icon toggles this.
            _entryPassword.Visibility = false;
            _entryPassword.Text = _quamevelPassword;

            EventBox ebPasswordVisibility = new EventBox();
            // Without its own window the event box draws no background, so only the image shows.
            ebPasswordVisibility.VisibleWindow = false;
            ebPasswordVisibility.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
            ebPasswordVisibility.ButtonReleaseEvent += new ButtonReleaseEventHandler(EvPasswordVisibility_ButtonReleaseEvent);

            Label LabelEmail = new Label(Language.Translate(2510));
            LabelEmail.WidthRequest = _labelWidth;
            LabelEmail.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(LabelEmail);
            _entryEmail = new Entry();
            _entryEmail.Text = _bData.Email;

            Label LabelPhone = new Label(Language.Translate(2502));
            LabelPhone.WidthRequest = _labelWidth;
            LabelPhone.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(LabelPhone);
            _entryPhone = new Entry();
            _entryPhone.Text = _bData.PhoneNumber;

            HBox hbox = new HBox();
            // Expand and fill are off, so widgets keep their natural or requested width.
            hbox.PackStart(LabelPassword, false, false, 5);
            hbox.PackStart(_entryPassword, false, false, 5);
            hbox.PackStart(ebPasswordVisibility, false, false, 0);
            vbox.PackStart(hbox, false, false, 5);

            hbox = new HBox();
            hbox.PackStart(LabelEmail, false, false, 5);
            hbox.PackStart(_entryEmail, false, false, 5);
            vbox.PackStart(hbox, false, false, 5);

            hbox = new HBox();
            hbox.PackStart(LabelPhone, false, false, 5);
            hbox.PackStart(_entryPhone, false, false, 5);
            vbox.PackStart(hbox, false, false, 5);

            this.Content.Add(vbox);
            // Newly created Gtk widgets stay hidden until shown.
            this.ShowAll();
            
        }




        protected void EvPasswordVisibility_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            if (_entryPassword.Visibility)
                _entryPassword.Visibility = false;
            else
                _entryPassword.Visibility = true;
        }


        #region IWinForm implementation
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // Only the password is checked; an empty email or phone is accepted.
            if (String.IsNullOrEmpty(_entryPassword.Text))
            {
                MessageDG.ShowExclamation(this, "", Language.Translate(10490));
                return;
            }

            // License number and address are always overwritten from SolroMex, even for
            // caller-supplied data.
            _bData.LicNumber = SolroMex.Number;
            _bData.Email = _entryEmail.Text;
            _bData.PhoneNumber = _entryPhone.Text;
            _bData.Address = SolroMex.ClientAddress;


            // The password is passed from the entry, not stored back into _quamevelPassword.
            if (OnDataEnter != null)
                OnDataEnter(_entryPassword.Text, _bData);
            // Runs after the handlers, so the dialog still exists while they execute.
            this.Destroy();
        }
        #endregion
    }
}
