/*
 * Edits the contact fields of a customer Entity in an OK/Cancel form built on CommonFormUI. The
 * constructor stores the customer, initializes the base form, and then calls MyBuild. MyBuild
 * builds a scrolled column of labelled entries, wires the OK button, and fills the entries from
 * the customer. Only OK writes the entries back into the same Entity instance and sets Response,
 * so the caller sees the edits through its own reference. Nothing is saved here.
 */
using Gtk;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Business;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class CustomerContactsUI : CommonFormUI
	{
        /// <summary>
        /// Stays false unless OK is clicked. It is set before Destroy so the caller can read it
        /// after the form closes.
        /// </summary>
        public bool Response { get; set; }
		
		/// <summary>
		/// The entries are kept as fields because the OK handler reads them after MyBuild has
		/// returned.
		/// </summary>
		Entry entryContactName;
		Entry entryContactPhone;
		Entry entryContactEmail;
		Entry entryPhone1;
		Entry entryPhone2;
		Entry entryMobile1;
		Entry entryMobile2;
        Entry entryEmail1;
        Entry entryEmail2;
        Entry entryFax1;
        Entry entryFax2;
		
		Entity _customer = null;
        
        /// <summary>
        /// Form width 550 and height 400, a name string, and a translated title are passed to the
        /// base form.
        /// </summary>
        public CustomerContactsUI (Gtk.Window parent, Entity customer) : base (parent, 550, 400, "XRest.CustomerContactsUI", Language.Translate(32280))
        {
            _customer = customer;
            // Runs before MyBuild, which then uses the base form's FormButtonOK and Content.
            base.Initialize(CommonFormUI.FormType.OkCancelForm, true);
            this.MyBuild();
        }

        public void MyBuild ()
        {
            // With Automatic policies, scrollbars appear only when the rows do not fit in the
            // form.
            ScrolledWindow scroolLarge = new ScrolledWindow();
			scroolLarge.Name = "ScroolBarLarge";
			scroolLarge.VscrollbarPolicy = Gtk.PolicyType.Automatic;
			scroolLarge.HscrollbarPolicy = Gtk.PolicyType.Automatic;
			
			// The VBox cannot scroll on its own, so the viewport wraps it for the scrolled window.
			Viewport viewportLarge = new Viewport();
			viewportLarge.ShadowType = ShadowType.None;
			viewportLarge.BorderWidth = 0;
			scroolLarge.Add(viewportLarge);

			VBox vboxScroolLarge = new VBox();
			
			//Contact name
			HBox hboxName = new HBox();
			hboxName.PackStart(GetNewLabel(Language.Translate(2509) + ":", 100), false, false, 6);
			entryContactName = GetNewEntryText("", -1, 40, true);
			hboxName.PackStart(entryContactName, true, true, 6);
			vboxScroolLarge.PackStart(hboxName, false, false, 6);
			
			//Contact phone
			HBox hBoxPhone = new HBox();
			hBoxPhone.PackStart(GetNewLabel(Language.Translate(4276) + ":", 100), false, false, 6);
			entryContactPhone = GetNewEntryText("", -1, 20, true);
			hBoxPhone.PackStart(entryContactPhone, true, true, 6);
			// Both the entry and the empty Fixed expand, so any extra width is split between them
			// and the phone entry takes about half the row.
			hBoxPhone.PackStart(new Fixed(), true, true, 6);
			
			vboxScroolLarge.PackStart(hBoxPhone, false, false, 6);
			
			//Contact email
			HBox hBoxEmail = new HBox();
			hBoxEmail.PackStart(GetNewLabel(Language.Translate(4278) + ":", 100), false, false, 6);
			entryContactEmail = GetNewEntryText("", -1, 150, true);
			hBoxEmail.PackStart(entryContactEmail, true, true, 6);
			vboxScroolLarge.PackStart(hBoxEmail, false, false, 6);
			
			//Customer phone 1 and 2
			HBox hBoxPhone1 = new HBox();
			hBoxPhone1.PackStart(GetNewLabel(Language.Translate(2502) + " 1:", 100), false, false, 6);
			entryPhone1 = GetNewEntryText("", -1, 20, true);
			// The paired entries are not expanded, so each row keeps both fields at their natural
			// width side by side.
			hBoxPhone1.PackStart(entryPhone1, false, false, 6);
			hBoxPhone1.PackStart(GetNewLabel(Language.Translate(2502) + " 2:", 100, 0.5f), false, false, 6);
			entryPhone2 = GetNewEntryText("", -1, 20, true);
			hBoxPhone1.PackStart(entryPhone2, false, false, 6);
            vboxScroolLarge.PackStart(hBoxPhone1, false, false, 6);
			
			//Customer mobile phone 1 and 2
			HBox hBoxMobilePhone = new HBox();
			hBoxMobilePhone.PackStart(GetNewLabel(Language.Translate(2503) + " 1:", 100), false, false, 6);
			entryMobile1 = GetNewEntryText("", -1, 20, true);
			hBoxMobilePhone.PackStart(entryMobile1, false, false, 6);
			hBoxMobilePhone.PackStart(GetNewLabel(Language.Translate(2503) + " 2:", 100, 0.5f), false, false, 6);
			entryMobile2 = GetNewEntryText("", -1, 20, true);
			hBoxMobilePhone.PackStart(entryMobile2, false, false, 6);
            vboxScroolLarge.PackStart(hBoxMobilePhone, false, false, 6);

            //Customer email 1 and 2
			HBox hboxEmail1 = new HBox();
            hboxEmail1.PackStart(GetNewLabel(Language.Translate(2510) + " 1:", 100), false, false, 6);
			entryEmail1 = GetNewEntryText("", -1, 150, true);
            hboxEmail1.PackStart(entryEmail1, true, true, 6);
            vboxScroolLarge.PackStart(hboxEmail1, false, false, 6);

            HBox hboxEmail2 = new HBox();
            hboxEmail2.PackStart(GetNewLabel(Language.Translate(2510) + " 2:", 100), false, false, 6);
			entryEmail2 = GetNewEntryText("", -1, 150, true);
            hboxEmail2.PackStart(entryEmail2, true, true, 6);
            vboxScroolLarge.PackStart(hboxEmail2, false, false, 6);

            //Customer Fax 1 and 2
			HBox hBoxFax1 = new HBox();
			hBoxFax1.PackStart(GetNewLabel(Language.Translate(2507) + " 1:", 100), false, false, 6);
			entryFax1 = GetNewEntryText("", -1, 20, true);
			hBoxFax1.PackStart(entryFax1, false, false, 6);
			hBoxFax1.PackStart(GetNewLabel(Language.Translate(2507) + " 2:", 100, 0.5f), false, false, 6);
			entryFax2 = GetNewEntryText("", -1, 20, true);
			hBoxFax1.PackStart(entryFax2, false, false, 6);
			vboxScroolLarge.PackStart(hBoxFax1, false, false, 6);

			// With a null customer, OK copies nothing but still sets Response and closes, so
			// Response alone does not prove that any data changed.
			FormButtonOK.Clicked += (sender) => {
                if (_customer != null)
                {
                    _customer.ContactName = entryContactName.Text;
                    _customer.ContactPhone = entryContactPhone.Text;
                    _customer.ContactEmail = entryContactEmail.Text;
                    _customer.Phone1 = entryPhone1.Text;
                    _customer.Phone2 = entryPhone2.Text;
                    _customer.MobilePhone1 = entryMobile1.Text;
                    _customer.MobilePhone2 = entryMobile2.Text;
                    _customer.Fax1 = entryFax1.Text;
                    _customer.Fax2 = entryFax2.Text;
                    _customer.Email1 = entryEmail1.Text;
                    _customer.Email2 = entryEmail2.Text;
                }
                this.Response = true;
                this.Destroy();
			};

			// Fills the entries after the handler is wired. The order does not matter here because
			// the handler runs only when OK is clicked.
			if (_customer != null)
			{
				//Name
				entryContactName.Text = _customer.ContactName;
				//Contact phone
				entryContactPhone.Text = _customer.ContactPhone;
				//Contact email
				entryContactEmail.Text = _customer.ContactEmail;
				//Customer phone 1 and 2
				entryPhone1.Text = _customer.Phone1;
				entryPhone2.Text = _customer.Phone2;
                //Customer mobile phone 1 and 2
				entryMobile1.Text = _customer.MobilePhone1;
				entryMobile2.Text = _customer.MobilePhone2;
				//Customer Fax 1 and 2
				entryFax1.Text = _customer.Fax1;
				entryFax2.Text = _customer.Fax2;
                //Email 1 and 2
				entryEmail1.Text = _customer.Email1;
				entryEmail2.Text = _customer.Email2;
			}
			
			// The column is attached last, after every row exists, and the scrolled window expands
			// to fill the form's content area.
			viewportLarge.Add(vboxScroolLarge);
			Content.PackStart(scroolLarge, true, true, 6);
        }
	}
}
