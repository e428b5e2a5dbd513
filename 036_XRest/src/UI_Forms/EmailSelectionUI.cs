/*
 * Shows a dialog where the user picks which of a customer's email addresses to use, and can type
 * extra addresses by hand. The constructor first builds labelled address strings from the
 * customer. It then lays out a select-all box, one check box per address inside a scrolled area,
 * and an entry with a "+" button for new addresses. Each new address is validated, checked for
 * duplicates and added as a ticked box. When OK is pressed, the ticked labels have their prefix
 * stripped and are stored in SelectedEmails before the window is destroyed; only OnConfirm assigns
 * that property, so otherwise it stays an empty list.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms
{
    public class EmailSelectionUI : CommonFormUI
    {
        /// <summary>
        /// Display strings of the form "label - address", built once in the constructor; addresses
        /// added later go only into _emailChecks, not here.
        /// </summary>
        private readonly List<string> _emails;
        /// <summary>
        /// Every address check box, both the initial ones and those added later, in display order;
        /// the select-all box is not in this list.
        /// </summary>
        private readonly List<CheckButton> _emailChecks = new List<CheckButton>();
        private VBox _emailsVBox;
        public List<string> SelectedEmails { get; private set; } = new List<string>();
        private Entry _newEmailEntry;

        /// <summary>
        /// The title is translated with the account name; when the customer is not an Account, the
        /// name argument is null.
        /// </summary>
        public EmailSelectionUI(Window parent, Entity customer) : base(parent, ViewUtils.scale(600), ViewUtils.scaleHeight(350), "XRest.EmailSelectionUI", Language.Translate(36046, ((customer as Account)?.Name)))
        {
            // This must run before Build, because Build creates one check box per entry of
            // _emails.
            _emails = BuildEmailList(customer);

            Initialize(FormType.OkCancelForm);
            WindowPosition = WindowPosition.CenterAlways;
            Build();

            FormButtonOK.Clicked += (a) => OnConfirm();
        }

        /// <summary>
        /// Entries come in a fixed order: the account contact email, then Email1, then Email2.
        /// Blank fields are skipped, a null customer gives an empty list, and the same address in
        /// two fields appears twice with different labels.
        /// </summary>
        private List<string> BuildEmailList(Entity customer)
        {
            var emails = new List<string>();

            void AddIfValid(string label, string email)
            {
                if (!string.IsNullOrWhiteSpace(email))
                {
                    // Each entry is shown as "label - address"; OnConfirm splits on the last " - "
                    // to recover the address.
                    emails.Add(label + " - " + email.Trim());
                }
            }

            AddIfValid(Language.Translate(31257), (customer as Account)?.ContactEmail);
            AddIfValid(Language.Translate(32995), customer?.Email1);
            AddIfValid(Language.Translate(46962), customer?.Email2);

            return emails;
        }

        private void Build()
        {
            VBox mainContent = new VBox(false, ViewUtils.scale(10));
            _emailsVBox = new VBox(false, 4);

            // Select All Checkbox
            string selectAllButtonText = "(" + Language.Translate(40541) + ")";
            var selectAllCheck = new CheckButton(selectAllButtonText);
            // The select-all handler copies its state to every box in _emailChecks at the moment
            // it is toggled, including boxes added later, but unticking a single box does not
            // clear select-all.
            selectAllCheck.Toggled += (s, e) =>
            {
                foreach (var chk in _emailChecks)
                    chk.Active = selectAllCheck.Active;
            };
            _emailsVBox.PackStart(selectAllCheck, false, false, 2);

            // Available Emails
            foreach (var email in _emails)
            {
                var check = new CheckButton(email);
                _emailChecks.Add(check);
                _emailsVBox.PackStart(check, false, false, 2);
            }

            // Scrollable container
            var scrolledWindow = new ScrolledWindow();
            scrolledWindow.AddWithViewport(_emailsVBox);
            mainContent.PackStart(scrolledWindow, true, true, 0);

            // Add new email field
            var newEmailBox = new HBox(false, 6);
            var newLabel = new Label(Language.Translate(36032));
            newLabel.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
            newLabel.ModifyFont(Pango.FontDescription.FromString("12"));
            _newEmailEntry = new Entry();
            var addEmailButton = new XDctrButtonWT() { Text = "+", WidthRequest = ViewUtils.scale(36), HeightRequest = ViewUtils.scaleHeight(30) };
            addEmailButton.ButtonClicked += (s, e) => OnAddEmail();

            newEmailBox.PackStart(newLabel, false, false, 2);
            newEmailBox.PackStart(_newEmailEntry, true, true, 2);
            newEmailBox.PackStart(addEmailButton, false, false, 0);

            mainContent.PackStart(newEmailBox, false, false, 0);
            Content.PackStart(mainContent, true, true, 6);

            // Adds extra keyboard button near the buttonOk
            HBox buttonHBox = FormButtonOK?.Parent as HBox;
            if (buttonHBox != null)
            {
                XDctrButtonWT keyboardButton = new XDctrButtonWT(ButtonType.Keyboard) { WidthRequest = ViewUtils.scale(40), HeightRequest = ViewUtils.scaleHeight(40) };
                // Focus moves to the new-address entry first, because OnKeyBoard works on
                // whichever widget holds the window focus.
                keyboardButton.ButtonClicked += (s, e) => { _newEmailEntry.GrabFocus(); OnKeyBoard(); };
                buttonHBox.PackStart(keyboardButton, false, false, 2);
                buttonHBox.ReorderChild(keyboardButton, 0);
            }

            ShowAll();
        }

        /// <summary>
        /// Returns true for a valid address; otherwise it shows an error message and returns false,
        /// so callers only need to react to the result.
        /// </summary>
        private bool ValidateEmail(object arg)
        {
            var value = arg?.ToString();
            if (RalnoRa.Utils.StringUtils.IsEmail(value))
            {
                return true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12229), Language.Translate(20155));
                return false;
            }
        }

        /// <summary>
        /// The typed text is trimmed and ignored if empty, then cleared if invalid. It gets the
        /// translated "new" label, and it is dropped if a box with the same label already exists,
        /// compared case-insensitively. The duplicate check compares whole labels, so an address
        /// already listed under a customer label is still added once with the new label.
        /// </summary>
        private void OnAddEmail()
        {
            var email = (_newEmailEntry.Text ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(email))
                return;

            if (!ValidateEmail(email))
            {
                _newEmailEntry.Text = string.Empty;
                return;
            }


            string displayMail = Language.Translate(37677) + " - " + email;

            if (_emailChecks.Any(c => string.Equals(c.Label, displayMail, StringComparison.OrdinalIgnoreCase)))
            {
                _newEmailEntry.Text = string.Empty;
                return;
            }

            var newCheck = new CheckButton(displayMail) { Active = true };
            _emailChecks.Add(newCheck);
            _emailsVBox.PackStart(newCheck, false, false, 2);
            // ShowAll is needed so the box packed after the first display actually appears.
            _emailsVBox.ShowAll();
            _newEmailEntry.Text = string.Empty;
        }

        private void OnKeyBoard()
        {
            // Only an Entry that has focus gets the on-screen keyboard, which receives the entry
            // by reference.
            var entry = Focus as Gtk.Entry;
            if (entry != null)
            {
                var keyboardDialog = new KeyboardWT(this, ref entry, true, true);
            }
        }

        private void OnConfirm()
        {
            // Remove the label prefix before the last " - " separator, if present
            SelectedEmails = _emailChecks
                .Where(c => c.Active)
                .Select(c =>
                {
                    var idx = c.Label.LastIndexOf(" - ", StringComparison.Ordinal);
                    return idx >= 0 ? c.Label.Substring(idx + 3).Trim() : c.Label.Trim();
                })
                .ToList();

            Destroy();
        }
    }
}
