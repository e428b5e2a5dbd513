/*
 * Shows a modal picker of labelled email addresses, or of mobile numbers in phone mode, gathered
 * from a personal-data holder, and returns the ticked entries through EListEmail. The constructor
 * picks the mode, formats the translated titles with the holder's name, fills _allEmails through
 * GetEmailsFromEntity or GetPhoneNumbersFromEntity, and then binds the window to itself. The
 * helpers and SetMainMail share _selectedEmails: the helpers preselect the holder's primary
 * entries, and SetMainMail selects the first entry only when nothing was preselected. Each entry
 * is a display string "label  -  value", and OK returns these strings with the prefix included.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class EmailSelectionView : DXWindow, INotifyPropertyChanged
    {
        private string _titleEntity;

        /// <summary>
        /// Backing list of choices. The constructor replaces it with a helper's result, and the add
        /// button later extends it in place.
        /// </summary>
        private ObservableCollection<string> _allEmails = new ObservableCollection<string>();
        /// <summary>
        /// Initial selection exposed through SelectedEmails. It holds strings stored as objects,
        /// filled by the helpers and SetMainMail before the window is shown.
        /// </summary>
        private List<object> _selectedEmails = new List<object>();

        /// <summary>
        /// Stays null until OK is pressed, and is overwritten on every OK click, even when the
        /// selection is empty.
        /// </summary>
        private List<string> _eListEmail;

        private IPersonalDataHolder _entity;
        private string _newEmail;
        private string _mask;
        private string _title;
        private string _labelTitle;

        public List<string> EListEmail
        {
            get { return _eListEmail; }
        }

        public string TitleEntity
        {
            get { return this._titleEntity; }
        }

        public ObservableCollection<string> AllEmails
        {
            get { return this._allEmails; }
        }

        public List<object> SelectedEmails
        {
            get { return _selectedEmails; }

            set
            {
                _selectedEmails = value;
                RaisePropertyChanged("SelectedEmails");
            }
        }

        public string NewEmail
        {
            get { return this._newEmail; }
            // Holds the raw value to add. uiItemsValues_EventButtonClick reads it and prefixes it.
            set { _newEmail = value; }
        }

        public string Mask
        {
            get { return _mask; }
        }

        public string Title1
        {
            get { return _title; }
        }

        public string LabelTitle
        {
            get { return _labelTitle; }
            set { _labelTitle = value; }
        }

        /// <summary>
        /// Defaults to email mode.
        /// </summary>
        public EmailSelectionView(IPersonalDataHolder entity) : this(entity, false)
        {
        }

        public EmailSelectionView(IPersonalDataHolder entity, bool usePhoneNumbers)
        {
            new DXToolWindow(
                this, new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document_text-import.png",
                    IconPathType = UriKind.Absolute
                }
            );

            InitializeComponent();


            this._entity = entity;


            // Phone mode swaps the title texts, the list source and the input mask for the
            // manual-entry editor.
            if (usePhoneNumbers)
            {
                if (_entity != null)
                {
                    // Switches on the exact runtime type name. A subclass of Entity or UserBE with
                    // another name takes the default branch and uses ContactName.
                    switch (_entity.GetType().Name)
                    {
                        case "Entity":
                            this._titleEntity = Language.Translate(44021, new[] { ((Entity)this._entity).Name });
                            break;
                        case "UserBE":
                            this._titleEntity = Language.Translate(44021, new[] { ((UserBE)this._entity).Name });
                            break;
                        default:
                            this._titleEntity = Language.Translate(44021, new[] { this._entity.ContactName });
                            break;
                    }
                    this._allEmails = GetPhoneNumbersFromEntity();
                }
                else
                {
                    // With no holder, only a generic title is set and the list stays empty, so
                    // values can only be added by hand.
                    this._titleEntity = Language.Translate(44022);
                }
                // Numbers typed by hand must be exactly nine digits under this regular mask.
                this._mask = "[0-9]{9}";
                this.uiItemsValues.MaskType = MaskType.Regular;
                this._title = Language.Translate(44023);
                this._labelTitle = Language.Translate(44024);
            }
            else
            {
                if (_entity != null)
                {
                    switch (_entity.GetType().Name)
                    {
                        case "Entity":
                            this._titleEntity = Language.Translate(36046, new[] { ((Entity)this._entity).Name });
                            break;
                        case "UserBE":
                            this._titleEntity = Language.Translate(36046, new[] { ((UserBE)this._entity).Name });
                            break;
                        default:
                            this._titleEntity = Language.Translate(36046, new[] { this._entity.ContactName });
                            break;
                    }
                    this._allEmails = GetEmailsFromEntity();
                }
                else
                {
                    this._titleEntity = Language.Translate(44025);
                }
                this._labelTitle = Language.Translate(36032);

                this.uiItemsValues.MaskType = MaskType.RegEx;
                this._mask = @"(([a-zA-Z0-9_\-\.\+]+)@\w+([-.]\w+)*\.\w+([-.]\w+)*)";
                this._title = Language.Translate(36031);
            }


            // From here on, bindings resolve against this window's own properties.
            this.DataContext = this;

            // Runs after the list is filled so it can fall back to the first entry. Example: an
            // Entity with an empty ContactEmail and Email1 "c@x" gets no preselection from the
            // helper, so the Email1 entry is selected. With no entries at all, nothing is
            // selected.
            SetMainMail();

            RaisePropertyChanged("Title");
            RaisePropertyChanged("TitleEntity");
            RaisePropertyChanged("Mask");
            RaisePropertyChanged("LabelTitle");
        }

        private void SetMainMail()
        {
            if (this._allEmails.Count > 0 && this._selectedEmails.Count == 0)
            {
                this._selectedEmails.Add(this._allEmails.ElementAt(0));
            }
        }

        /// <summary>
        /// Builds the email choices in a fixed order. An Entity gives its ContactEmail entries,
        /// then Email1, then Email2, then each contact's Email1 to Email3. A UserBE gives only
        /// Email, and any other holder gives ContactEmail. Only Entity values are split on ';' and
        /// labelled.
        /// </summary>
        private ObservableCollection<string> GetEmailsFromEntity()
        {
            string[] temp;

            switch (_entity.GetType().Name)
            {
                case "Entity":
                {
                    var entity = (Entity) this._entity;

                        var emails = new string[0];

                        // A value containing ';' is split into several entries; otherwise the
                        // trimmed value is the single entry. Example: "a@x;b@x" becomes two
                        // entries, "<label>  -  a@x" and "<label>  -  b@x".
                        if (!string.IsNullOrEmpty(entity.ContactEmail))
                        {
                            emails = new[] {entity.ContactEmail.Trim()};
                            if (entity.ContactEmail.Contains(";"))
                            {
                                emails = entity.ContactEmail.Split(';');
                            }

                            for (var i = 0; i <= emails.Length - 1; i++)
                            {
                                emails[i] = Language.Translate(31257) + "  -  " + emails[i];
                                // ContactEmail entries are the only preselected ones, so
                                // SetMainMail won't pick Email1 when a contact email exists.
                                this._selectedEmails.Add(emails[i]);
                            }
                        }

                        var emails2 = new string[0];
                        if (!string.IsNullOrEmpty(entity.Email1))
                        {
                            emails2 = new[] {entity.Email1.Trim()};
                            if (entity.Email1.Contains(";"))
                            {
                                emails2 = entity.Email1.Split(';');
                            }

                            for (var i = 0; i <= emails2.Length - 1; i++)
                            {
                                emails2[i] = Language.Translate(37676) + "  -  " + emails2[i];
                            }
                        }

                        var emails3 = new string[0];
                        if (!string.IsNullOrEmpty(entity.Email2))
                        {
                            emails3 = new[] {entity.Email2.Trim()};
                            if (entity.Email2.Contains(";"))
                            {
                                emails3 = entity.Email2.Split(';');
                            }

                            for (var i = 0; i <= emails3.Length - 1; i++)
                            {
                                emails3[i] = Language.Translate(46962) + "  -  " + emails3[i];
                            }
                        }

                        // Joins the entity's own entries in the order ContactEmail, Email1,
                        // Email2. Contact entries are appended after them.
                        temp = emails.Concat(emails2).Concat(emails3).ToArray();


                        // CONTACTOS

                        if (string.IsNullOrEmpty(entity.KeyId)) return new ObservableCollection<string>(temp.ToList());
                        // Contacts are loaded through EntityContactsPresenter for the entity's
                        // KeyId. A blank KeyId or an empty contact list returns only the entity's
                        // own addresses.
                        var entities =
                            new EntityContactsPresenter(entity.KeyId, true).GetEntityList(true);

                        if (entities.Count <= 0) return new ObservableCollection<string>(temp.ToList());
                        
                        var phones1 = new string[0];
                        var phones2 = new string[0];
                        var phones3 = new string[0];
                        var phones4 = new string[0];

                        // phones1 to phones3 are reset for each contact, while phones4 builds up
                        // across contacts. The result follows contact order, with Email1, Email2
                        // and Email3 for each contact.
                        foreach (var eContact in entities)
                        {
                            phones1 = new string[0];
                            if (!string.IsNullOrEmpty(eContact.Email1))
                            {
                                phones1 = new[] {eContact.Email1.Trim()};
                                if (eContact.Email1.Contains(";"))
                                {
                                    phones1 = eContact.Email1.Split(';');
                                }

                                for (var i = 0; i <= phones1.Length - 1; i++)
                                {
                                    // A contact entry is labelled with the contact's name,
                                    // prefixed by "(Position) " when a position is set. Example:
                                    // Position "Sales", Name "Ann", Email1 "ann@x" gives "(Sales)
                                    // Ann  -  ann@x".
                                    if (!string.IsNullOrEmpty(eContact.Position))
                                        phones1[i] = "(" + eContact.Position + ") " + eContact.Name + "  -  " + phones1[i];
                                    else phones1[i] = eContact.Name + "  -  " + phones1[i];
                                }
                            }

                            phones2 = new string[0];
                            if (!string.IsNullOrEmpty(eContact.Email2))
                            {
                                phones2 = new[] {eContact.Email2.Trim()};
                                if (eContact.Email2.Contains(";"))
                                {
                                    phones2 = eContact.Email2.Split(';');
                                }

                                for (var i = 0; i <= phones2.Length - 1; i++)
                                {
                                    if (!string.IsNullOrEmpty(eContact.Position))
                                        phones2[i] = "(" + eContact.Position + ") " + eContact.Name + "  -  " + phones2[i];
                                    else phones2[i] = eContact.Name + "  -  " + phones2[i];
                                }
                            }

                            phones3 = new string[0];
                            if (!string.IsNullOrEmpty(eContact.Email3))
                            {
                                phones3 = new[] {eContact.Email3.Trim()};
                                if (eContact.Email3.Contains(";"))
                                {
                                    phones3 = eContact.Email3.Split(';');
                                }

                                for (var i = 0; i <= phones3.Length - 1; i++)
                                {
                                    if (!string.IsNullOrEmpty(eContact.Position))
                                        phones3[i] = "(" + eContact.Position + ") " + eContact.Name + "  -  " + phones3[i];
                                    else phones3[i] = eContact.Name + "  -  " + phones3[i];
                                }
                            }

                            phones4 = phones4.Concat(phones1).ToArray();
                            phones4 = phones4.Concat(phones2).ToArray();
                            phones4 = phones4.Concat(phones3).ToArray();
                        }

                        temp = temp.Concat(phones4).ToArray();
                        break;
                    }

                case "UserBE":
                {
                    var entity = (UserBE) this._entity;
                    // A UserBE, like the default holder below, adds at most one value, with no
                    // label and no splitting.
                    temp = string.IsNullOrEmpty(entity.Email) ? new string[0] : new[] {entity.Email};
                    break;
                }
                default:
                    temp = string.IsNullOrEmpty(_entity.ContactEmail) ? new string[0] : new[] {_entity.ContactEmail};
                    break;
            }

            return new ObservableCollection<string>(temp.ToList());
        }

        /// <summary>
        /// Same shape as the email builder, but for mobile numbers. An Entity gives MobilePhone1,
        /// then MobilePhone2, then each contact's MobilePhone1 to MobilePhone3. Contacts come from
        /// entity.ContactList rather than a presenter, and whitespace-only values are skipped.
        /// </summary>
        private ObservableCollection<string> GetPhoneNumbersFromEntity()
        {
            string[] temp;

            switch (_entity.GetType().Name)
            {
                case "Entity":
                {
                    var entity = (Entity) this._entity;

                        var emails = new string[0];

                        var emails2 = new string[0];
                        if (!string.IsNullOrEmpty(entity.MobilePhone1) && !string.IsNullOrEmpty(entity.MobilePhone1.Trim()))
                        {
                            emails = new[] {entity.MobilePhone1.Trim()};
                            if (entity.MobilePhone1.Contains(";"))
                            {
                                emails = entity.MobilePhone1.Split(';');
                            }

                            for (var i = 0; i <= emails.Length - 1; i++)
                            {
                                emails[i] = Language.Translate(37676) + "  -  " + emails[i];
                                // MobilePhone1 entries are preselected; MobilePhone2 entries are
                                // not, although both get the same translated label.
                                this._selectedEmails.Add(emails[i]);
                            }
                        }

                        if (!string.IsNullOrEmpty(entity.MobilePhone2) && !string.IsNullOrEmpty(entity.MobilePhone2.Trim()))
                        {
                            emails2 = new[] {entity.MobilePhone2.Trim()};
                            if (entity.MobilePhone2.Contains(";"))
                            {
                                emails2 = entity.MobilePhone2.Split(';');
                            }

                            for (var i = 0; i <= emails2.Length - 1; i++)
                            {
                                emails2[i] = Language.Translate(37676) + "  -  " + emails2[i];
                            }
                        }

                        temp = emails.Concat(emails2).ToArray();

                        // CONTACTOS
                        if (string.IsNullOrEmpty(entity.KeyId) || entity.ContactList == null || entity.ContactList.Count <= 0) 
                            return new ObservableCollection<string>(temp.ToList());
                        
                        // A blank KeyId or a null or empty ContactList has already returned the
                        // entity's own numbers, so contacts exist from here on.
                        var phones = new string[0];
                        var phones2 = new string[0];
                        var phones3 = new string[0];
                        var phones4 = new string[0];

                        foreach (var eContact in entity.ContactList)
                        {
                            phones = new string[0];
                            if (!string.IsNullOrEmpty(eContact.MobilePhone1) && !string.IsNullOrEmpty(eContact.MobilePhone1.Trim()))
                            {
                                phones = new[] {eContact.MobilePhone1.Trim()};
                                if (eContact.MobilePhone1.Contains(";"))
                                {
                                    phones = eContact.MobilePhone1.Split(';');
                                }

                                for (var i = 0; i <= phones.Length - 1; i++)
                                {
                                    // Contact numbers are labelled with the contact's name only,
                                    // never the position.
                                    phones[i] = eContact.Name + "  -  " + phones[i];
                                }
                            }

                            phones2 = new string[0];
                            if (!string.IsNullOrEmpty(eContact.MobilePhone2) && !string.IsNullOrEmpty(eContact.MobilePhone2.Trim()))
                            {
                                phones2 = new[] {eContact.MobilePhone2.Trim()};
                                if (eContact.MobilePhone2.Contains(";"))
                                {
                                    phones2 = eContact.MobilePhone2.Split(';');
                                }

                                for (var i = 0; i <= phones2.Length - 1; i++)
                                {
                                    phones2[i] = eContact.Name + "  -  " + phones2[i];
                                }
                            }

                            phones3 = new string[0];
                            if (!string.IsNullOrEmpty(eContact.MobilePhone3) && !string.IsNullOrEmpty(eContact.MobilePhone3.Trim()))
                            {
                                phones3 = new[] {eContact.MobilePhone3.Trim()};
                                if (eContact.MobilePhone3.Contains(";"))
                                {
                                    phones3 = eContact.MobilePhone3.Split(';');
                                }

                                for (var i = 0; i <= phones3.Length - 1; i++)
                                {
                                    phones3[i] = eContact.Name + "  -  " + phones3[i];
                                }
                            }

                            phones4 = phones4.Concat(phones).ToArray();
                            phones4 = phones4.Concat(phones2).ToArray();
                            phones4 = phones4.Concat(phones3).ToArray();
                        }

                        temp = temp.Concat(phones4).ToArray();
                        break;
                    }

                case "UserBE":
                {
                    var entity = (UserBE) this._entity;
                    // A UserBE or any other holder adds at most one unlabelled, unsplit number.
                    temp = string.IsNullOrEmpty(entity.MobilePhone) ? new string[0] : new[] {entity.MobilePhone};
                    break;
                }
                default:
                    temp = string.IsNullOrEmpty(_entity.ContactMobilePhoneNumber) ? new string[0] : new[] {_entity.ContactMobilePhoneNumber};
                    break;
            }

            return new ObservableCollection<string>(temp.ToList());
        }

        /// <summary>
        /// Reads the list box's current selection rather than SelectedEmails, so the result
        /// reflects what the user ticked, prefixes included.
        /// </summary>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = this.ListBoxEditEmails.SelectedItems;
            _eListEmail = selectedItems.Cast<string>().ToList();

            // Setting DialogResult to true closes the modal window. With nothing selected, a
            // warning is shown and the window stays open.
            if (_eListEmail.Count > 0)
            {
                DialogResult = true;
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning, Language.Translate(36047), Language.Translate(36048)
                );
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false. EListEmail keeps what an earlier OK click stored, or
            // stays null.
            DialogResult = false;
        }

        private void uiItemsValues_EventButtonClick(object sender, RoutedEventArgs e)
        {
            // A null or empty value is ignored.
            if (!string.IsNullOrEmpty(this._newEmail))
            {
                // The prefixed text is written back into _newEmail, so the item added and selected
                // is the labelled string, for example "<label>  -  x@y". Adding the same value
                // twice creates two equal entries.
                this._newEmail = Language.Translate(37677) + "  -  " + this._newEmail;

                this._allEmails.Add(this._newEmail);
                RaisePropertyChanged("AllEmails");

                // Selecting the new item includes it in the OK result, and clearing the editor
                // text readies it for the next value.
                this.ListBoxEditEmails.SelectedItems.Add(this._newEmail);
                this.uiItemsValues.Text = "";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells bindings to re-read the named property, and does nothing when no handler is
        /// subscribed.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
