/*
 * Runs a modal, borderless dialog that edits three observation templates, one per notebook tab,
 * each with an enable check box, a button caption of up to eight characters and a multi-line
 * template text. The constructor builds the widgets, fills them from
 * EntityObsTemplateManager.GetAll, then runs the toggle handler once so each tab's fields start
 * enabled or greyed to match its check box. Focus events on every entry and text view record the
 * focused widget, so the keyboard button can open an on-screen keyboard bound to it. OK builds
 * three EntityObsTemplate objects from the widgets, saves them together, closes the window and
 * refreshes MainWindow.GlobalEntityObsTemplate, while Cancel only destroys the window.
 */
using System;
using Gtk;
using FontDescription = Pango.FontDescription;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gdk;

namespace XRest
{
	public class EntityObsConfigUI : Gtk.Window
	{
		#region Declaring Variables
		/// <summary>
		/// Last Entry or TextView that received focus, used by OpenKeyboard as the keyboard's
		/// target; it stays null until one of the six editable fields gains focus.
		/// </summary>
		private object currentFocusedObject;
		/// <summary>
		/// Unscaled design size: MyBuild passes both values through ViewUtils scaling and insets
		/// the main box by a scaled 10-pixel margin on each side, which is why 20 is subtracted.
		/// </summary>
		private int _formWidth = 650;
		private int _formHeight = 460;

		// Main Container
		private Gtk.VBox mainVbox;

		/// <summary>
		/// Widget group for tab 1; tabs 2 and 3 repeat the same layout, and the two VBoxes are what
		/// OnCheckUseTextToggled enables or disables.
		/// </summary>
		private Gtk.CheckButton checkUseText1;
		private Gtk.VBox vboxButtonText1;
		private Gtk.HBox hboxButtonText1;
		private Gtk.Label labelButtonText1;
		private Gtk.Entry txtButtonText1;
		private Gtk.VBox vboxTemplate1;
		private Gtk.Label labelTemplate1;
		private Gtk.TextView txtTemplate1;
		private Gtk.ScrolledWindow scroll1;

		private Gtk.CheckButton checkUseText2;
		private Gtk.VBox vboxButtonText2;
		private Gtk.HBox hboxButtonText2;
		private Gtk.Label labelButtonText2;
		private Gtk.Entry txtButtonText2;
		private Gtk.VBox vboxTemplate2;
		private Gtk.Label labelTemplate2;
		private Gtk.TextView txtTemplate2;
		private Gtk.ScrolledWindow scroll2;

		private Gtk.CheckButton checkUseText3;
		private Gtk.VBox vboxButtonText3;
		private Gtk.HBox hboxButtonText3;
		private Gtk.Label labelButtonText3;
		private Gtk.Entry txtButtonText3;
		private Gtk.VBox vboxTemplate3;
		private Gtk.Label labelTemplate3;
		private Gtk.TextView txtTemplate3;
		private Gtk.ScrolledWindow scroll3;

		private NotebookXD notebook;
		private Gtk.VBox firstPage;
		private Gtk.VBox secondPage;
		private Gtk.VBox thirdPage;

		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonVars;
		private XDctrButtonWT buttonOk;
		private XDctrButtonWT buttonCancel;
		#endregion

		#region Construtores da Interface
		/// <summary>
		/// Order matters: MyBuild must create the widgets before LoadConfiguration writes into
		/// them. The final toggle call covers the case where loading changed no Active value,
		/// because GTK raises Toggled only on a real change.
		/// </summary>
		public EntityObsConfigUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
		{
			// A frameless dialog, kept centred over its parent and blocking input to the parent
			// while it is open.
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.Modal = true;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			MyBuild();
			LoadConfiguration();

			OnCheckUseTextToggled(null, null);
		}
		#endregion

		#region Construindo a janela
		private void MyBuild()
		{
		 	// The Fixed is painted with the skin background at the scaled form size, and all
		 	// content goes into mainVbox, placed at a scaled (10, 10) offset.
		 	Fixed fixedBackground = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, ViewUtils.scale(_formWidth), ViewUtils.scaleHeight(_formHeight));
			this.Add(fixedBackground);

			mainVbox = new Gtk.VBox();
			mainVbox.WidthRequest = ViewUtils.scale(_formWidth) - ViewUtils.scale(20);
			mainVbox.HeightRequest = ViewUtils.scaleHeight(_formHeight) - ViewUtils.scaleHeight(20);
			fixedBackground.Put(mainVbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

			Gtk.HBox hboxTitle = new Gtk.HBox();
			Gtk.Label lblTitle = new Gtk.Label();
			lblTitle.LabelProp = Language.Translate(20334);
			lblTitle.Xalign = 0;
			// The font size is scaled too, so the title grows with the screen scale like the rest
			// of the layout.
			lblTitle.ModifyFont(FontDescription.FromString("Sans Bold " + ViewUtils.scale(14).ToString()));
			SkinUtilsUI.Font.SetLabelFontColor(lblTitle, "");
			hboxTitle.PackStart(lblTitle, false, false, 6);
			mainVbox.PackStart(hboxTitle, false, true, 6);

			this.notebook = new NotebookXD();
			this.notebook.Name = "notebook";
			mainVbox.PackStart(notebook, true, true, 6);

			firstPage = new Gtk.VBox();
			secondPage = new Gtk.VBox();
			thirdPage = new Gtk.VBox();

			// Página 1
			Gtk.HBox hboxCheck1 = new Gtk.HBox();
			// The caption is the translated text followed by the tab number.
			checkUseText1 = new Gtk.CheckButton(Language.Translate(20373) +"1");
			// All three check boxes share one handler, which refreshes the sensitivity of all
			// three tabs at once.
			checkUseText1.Toggled += OnCheckUseTextToggled;
			hboxCheck1.PackStart(checkUseText1, false, false, 6);
			firstPage.PackStart(hboxCheck1, false, false, 6);

			vboxButtonText1 = new Gtk.VBox();
			labelButtonText1 = new Gtk.Label(Language.Translate(20374) + " :");
			labelButtonText1.WidthRequest = ViewUtils.scale(120);
			labelButtonText1.Xalign = 0f;
			firstPage.PackStart(vboxButtonText1, false, false, 6);
			vboxButtonText1.PackStart(labelButtonText1, false, false, 6);

			txtButtonText1 = new Entry();
			// Limits the button caption to eight characters.
			txtButtonText1.MaxLength = 8;
			txtButtonText1.WidthRequest = ViewUtils.scale(80);
            // Lets ActivateKeyboard record this field as the target of the keyboard button.
            txtButtonText1.FocusInEvent += ActivateKeyboard;
			hboxButtonText1 = new Gtk.HBox();
			hboxButtonText1.PackStart(txtButtonText1, false, false, 6);
			hboxButtonText1.PackStart(new Gtk.Fixed(), false, true, 6);
			vboxButtonText1.PackStart(hboxButtonText1, false, false, 6);
			firstPage.PackStart(vboxButtonText1, false, false, 6);

			vboxTemplate1 = new Gtk.VBox();
			labelTemplate1 = new Gtk.Label(Language.Translate(20375) + " :");
			labelTemplate1.WidthRequest = ViewUtils.scale(120);
			labelTemplate1.Xalign = 0f;
			scroll1 = new Gtk.ScrolledWindow();
			scroll1.ShadowType = ShadowType.In;
			scroll1.HscrollbarPolicy = PolicyType.Automatic;
			scroll1.VscrollbarPolicy = PolicyType.Automatic;
			txtTemplate1 = new Gtk.TextView();
			txtTemplate1.BorderWidth = 0;
			txtTemplate1.SetBorderWindowSize(TextWindowType.Widget, 1);
            txtTemplate1.FocusInEvent += ActivateKeyboard;
			scroll1.Add(txtTemplate1);

			vboxTemplate1.PackStart(labelTemplate1, false, false, 6);
			// Only the scrolled template area expands, so any extra page height goes to the text
			// view.
			vboxTemplate1.PackStart(scroll1, true, true, 6);
			firstPage.PackStart(vboxTemplate1, true, true, 6);


			// Tabs are added in order 1 to 3, matching array indices 0 to 2 used by
			// LoadConfiguration and the parameter order of SaveAll.
			notebook.AddNewTab(Language.Translate(20376) + " 1", null, firstPage);

			// Página 2
			Gtk.HBox hboxCheck2 = new Gtk.HBox();
			checkUseText2 = new Gtk.CheckButton(Language.Translate(20373) + "2");
			checkUseText2.Toggled += OnCheckUseTextToggled;
			hboxCheck2.PackStart(checkUseText2, false, false, 6);
			secondPage.PackStart(hboxCheck2, false, false, 6);

			vboxButtonText2 = new Gtk.VBox();
			labelButtonText2 = new Gtk.Label(Language.Translate(20374) + " :");
			labelButtonText2.WidthRequest = ViewUtils.scale(120);
			labelButtonText2.Xalign = 0f;
			secondPage.PackStart(vboxButtonText2, false, false, 6);
			vboxButtonText2.PackStart(labelButtonText2, false, false, 6);

			txtButtonText2 = new Entry();
			txtButtonText2.MaxLength = 8;
			txtButtonText2.WidthRequest = ViewUtils.scale(80);
            txtButtonText2.FocusInEvent += ActivateKeyboard;
			hboxButtonText2 = new Gtk.HBox();
			hboxButtonText2.PackStart(txtButtonText2, false, false, 6);
			hboxButtonText2.PackStart(new Gtk.Fixed(), false, true, 6);
			vboxButtonText2.PackStart(hboxButtonText2, false, false, 6);
			secondPage.PackStart(vboxButtonText2, false, false, 6);

			vboxTemplate2 = new Gtk.VBox();
			labelTemplate2 = new Gtk.Label(Language.Translate(20375) + " :");
			labelTemplate2.WidthRequest = ViewUtils.scale(120);
			labelTemplate2.Xalign = 0f;
			scroll2 = new Gtk.ScrolledWindow();
			scroll2.ShadowType = ShadowType.In;
			scroll2.HscrollbarPolicy = PolicyType.Automatic;
			scroll2.VscrollbarPolicy = PolicyType.Automatic;
			txtTemplate2 = new Gtk.TextView();
			txtTemplate2.BorderWidth = 0;
			txtTemplate2.SetBorderWindowSize(TextWindowType.Widget, 1);
            txtTemplate2.FocusInEvent += ActivateKeyboard;
			scroll2.Add(txtTemplate2);

			vboxTemplate2.PackStart(labelTemplate2, false, false, 6);
			vboxTemplate2.PackStart(scroll2, true, true, 6);
			secondPage.PackStart(vboxTemplate2, true, true, 6);

			notebook.AddNewTab(Language.Translate(20376) + " 2", null, secondPage);

			// Página 3
			Gtk.HBox hboxCheck3 = new Gtk.HBox();
			checkUseText3 = new Gtk.CheckButton(Language.Translate(20373) + "3");
			checkUseText3.Toggled += OnCheckUseTextToggled;
			hboxCheck3.PackStart(checkUseText3, false, false, 6);
			thirdPage.PackStart(hboxCheck3, false, false, 6);

			vboxButtonText3 = new Gtk.VBox();
			labelButtonText3 = new Gtk.Label(Language.Translate(20374) + " :");
			labelButtonText3.WidthRequest = ViewUtils.scale(120);
			labelButtonText3.Xalign = 0f;
			thirdPage.PackStart(vboxButtonText3, false, false, 6);
			vboxButtonText3.PackStart(labelButtonText3, false, false, 6);

			txtButtonText3 = new Entry();
			txtButtonText3.MaxLength = 8;
			txtButtonText3.WidthRequest = ViewUtils.scale(80);
            txtButtonText3.FocusInEvent += ActivateKeyboard;
			hboxButtonText3 = new Gtk.HBox();
			hboxButtonText3.PackStart(txtButtonText3, false, false, 6);
			hboxButtonText3.PackStart(new Gtk.Fixed(), false, true, 6);
			vboxButtonText3.PackStart(hboxButtonText3, false, false, 6);
			thirdPage.PackStart(vboxButtonText3, false, false, 6);

			vboxTemplate3 = new Gtk.VBox();
			labelTemplate3 = new Gtk.Label(Language.Translate(20375) + " :");
			labelTemplate3.WidthRequest = ViewUtils.scale(120);
			labelTemplate3.Xalign = 0f;
			scroll3 = new Gtk.ScrolledWindow();
			scroll3.ShadowType = ShadowType.In;
			scroll3.HscrollbarPolicy = PolicyType.Automatic;
			scroll3.VscrollbarPolicy = PolicyType.Automatic;
			txtTemplate3 = new Gtk.TextView();
			txtTemplate3.BorderWidth = 0;
			txtTemplate3.SetBorderWindowSize(TextWindowType.Widget, 1);
            txtTemplate3.FocusInEvent += ActivateKeyboard;
			scroll3.Add(txtTemplate3);

			vboxTemplate3.PackStart(labelTemplate3, false, false, 6);
			vboxTemplate3.PackStart(scroll3, true, true, 6);
			thirdPage.PackStart(vboxTemplate3, true, true, 6);


			notebook.AddNewTab(Language.Translate(20376) + " 3", null, thirdPage);

			Gtk.HBox hboxButtons = new Gtk.HBox();

			// This button uses the Clicked event with a handler that takes the button, unlike the
			// ButtonClicked handlers used by the other buttons.
			keyboardButton = new XDctrButtonWT(ButtonType.KeyBoard);
			keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
			keyboardButton.HeightRequest = 50;
			hboxButtons.PackStart(keyboardButton, false, false, 6);

			buttonVars = new XDctrButtonWT(ButtonType.FormSearchButton);
			buttonVars.Text = Language.Translate(20335);
			buttonVars.ButtonClicked += OnButtonVarsClicked;
			hboxButtons.PackStart(buttonVars, false, false, 6);

			// This expanding spacer pushes Cancel and OK to the right end of the row.
			hboxButtons.PackStart(new Gtk.Fixed(), true, true, 6);

			buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
			buttonCancel.HeightRequest = ViewUtils.scaleHeight(50);
			hboxButtons.PackStart(buttonCancel, false, false, 6);

			buttonOk = new XDctrButtonWT(ButtonType.OkButton);
			buttonOk.HeightRequest = ViewUtils.scaleHeight(50);
			hboxButtons.PackStart(buttonOk, false, false, 6);

			mainVbox.PackStart(hboxButtons, false, false, 6);

			buttonOk.ButtonClicked += this.OnButtonOkClicked;
			buttonCancel.ButtonClicked += this.OnButtonCancelClicked;

			this.ShowAll();
		}
		#endregion

		/// <summary>
		/// Shows the available template variables: every key of VarsDictionary is appended with a
		/// trailing space, so keys A and B give "A B ", while the dictionary values are not used.
		/// </summary>
		private void OnButtonVarsClicked(object sender, EventArgs args)
		{
			EntityObsTemplateManager eotm = new EntityObsTemplateManager();
			String str = "";
			foreach (KeyValuePair<string, string> _var in eotm.VarsDictionary)
			{
				str += _var.Key + " ";
			}
			MessageDG.ShowInfo(this, Language.Translate(20335), str);
		}

		#region Métodos auxiliares
		/// <summary>
		/// Every field is cleared and unchecked first, so a tab whose slot is null stays blank.
		/// GetAll's indices 0 to 2 map to tabs 1 to 3; if GetAll throws, returns null or returns
		/// fewer than three items, the bare catch shows an error, and tabs filled before the
		/// failure keep their values.
		/// </summary>
		private void LoadConfiguration()
		{
			EntityObsTemplateManager eotm = new EntityObsTemplateManager();
			EntityObsTemplate[] entitiesObsTemplate = null;
			this.checkUseText1.Active = false;
			this.txtButtonText1.Text = "";
			this.txtTemplate1.Buffer.Text = "";
			this.checkUseText2.Active = false;
			this.txtButtonText2.Text = "";
			this.txtTemplate2.Buffer.Text = "";
			this.checkUseText3.Active = false;
			this.txtButtonText3.Text = "";
			this.txtTemplate3.Buffer.Text = "";
			
			try
			{
				entitiesObsTemplate = eotm.GetAll();
				
				if(entitiesObsTemplate[0] != null)
				{
					// Setting Active can raise Toggled, which updates that tab's sensitivity right
					// away.
					this.checkUseText1.Active = entitiesObsTemplate[0].UseTemplate;
					this.txtButtonText1.Text = entitiesObsTemplate[0].ButtonDescription;
					this.txtTemplate1.Buffer.Text = entitiesObsTemplate[0].TemplateString;
				}
				
				if(entitiesObsTemplate[1] != null)
				{
					this.checkUseText2.Active = entitiesObsTemplate[1].UseTemplate;
					this.txtButtonText2.Text = entitiesObsTemplate[1].ButtonDescription;
					this.txtTemplate2.Buffer.Text = entitiesObsTemplate[1].TemplateString;
				}
				
				if(entitiesObsTemplate[2] != null)
				{
					this.checkUseText3.Active = entitiesObsTemplate[2].UseTemplate;
					this.txtButtonText3.Text = entitiesObsTemplate[2].ButtonDescription;
					this.txtTemplate3.Buffer.Text = entitiesObsTemplate[2].TemplateString;
				}
				
			}
			catch
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(20377));
			}
			
		}
		
		/// <summary>
		/// Closes without saving anything.
		/// </summary>
		private void OnButtonCancelClicked(object sender, EventArgs args)
		{
			this.Destroy();
		}
		
		/// <summary>
		/// All three templates are built from the current widget values whether or not their check
		/// box is ticked, so a disabled tab still saves its caption and text.
		/// </summary>
		private void OnButtonOkClicked(object sender, EventArgs args)
		{
			EntityObsTemplateManager eotm = new EntityObsTemplateManager();
            EntityObsTemplate eobsTemplate1 = null;
            EntityObsTemplate eobsTemplate2 = null;
            EntityObsTemplate eobsTemplate3 = null;
			
			eobsTemplate1 = new EntityObsTemplate();
            // An enabled tab with a blank caption is saved with its tab number, so tab 2 ticked
            // with an empty caption is saved as "2"; a disabled tab keeps its caption as typed,
            // even if it is empty.
            if (string.IsNullOrEmpty(this.txtButtonText1.Text) && this.checkUseText1.Active)
            {
                eobsTemplate1.ButtonDescription = "1";
            }
            else
            {
                eobsTemplate1.ButtonDescription = this.txtButtonText1.Text;
            }
            eobsTemplate1.UseTemplate = this.checkUseText1.Active;
			eobsTemplate1.TemplateString = this.txtTemplate1.Buffer.Text;
			
			eobsTemplate2 = new EntityObsTemplate();
			if (string.IsNullOrEmpty(this.txtButtonText2.Text) && this.checkUseText2.Active)
            {
                eobsTemplate2.ButtonDescription = "2";
            }
            else
            {
                eobsTemplate2.ButtonDescription = this.txtButtonText2.Text;
            }
            eobsTemplate2.UseTemplate = this.checkUseText2.Active;
			eobsTemplate2.TemplateString = this.txtTemplate2.Buffer.Text;
			
			eobsTemplate3 = new EntityObsTemplate();
			if (string.IsNullOrEmpty(this.txtButtonText3.Text) && this.checkUseText3.Active)
            {
                eobsTemplate3.ButtonDescription = "3";
            }
            else
            {
                eobsTemplate3.ButtonDescription = this.txtButtonText3.Text;
            }
            eobsTemplate3.UseTemplate = this.checkUseText3.Active;
			eobsTemplate3.TemplateString = this.txtTemplate3.Buffer.Text;
			
			// If SaveAll throws, the window stays open with an error so the user can retry. The
			// global copy is reloaded only after a successful save, so the rest of the program
			// sees the new templates.
			try
			{
				eotm.SaveAll(eobsTemplate1, eobsTemplate2, eobsTemplate3);
				this.Destroy();
				MainWindow.GlobalEntityObsTemplate = eotm.GetAll();
			}
			catch
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(10444));
			}
		}
		
		/// <summary>
		/// Greys out the caption and template boxes of each tab whose check box is clear, while the
		/// check box itself stays usable so it can be ticked again. The arguments are unused, which
		/// is why the constructor can pass nulls.
		/// </summary>
		private void OnCheckUseTextToggled(object sender, EventArgs e)
		{
			this.vboxButtonText1.Sensitive = this.checkUseText1.Active;
			this.vboxTemplate1.Sensitive = this.checkUseText1.Active;

			this.vboxButtonText2.Sensitive = this.checkUseText2.Active;
			this.vboxTemplate2.Sensitive = this.checkUseText2.Active;

			this.vboxButtonText3.Sensitive = this.checkUseText3.Active;
			this.vboxTemplate3.Sensitive = this.checkUseText3.Active;
		}
		#endregion

		/// <summary>
		/// Does nothing until a field has been focused. The exact type comparison matches only
		/// plain Entry or TextView. The entry case re-shows this window after creating the
		/// keyboard, while the text view case makes the keyboard modal.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(Entry))
				{
					Entry entry = (currentFocusedObject as Entry);
					new KeyboardWT(this, ref entry, false, true);
					this.ShowAll();
				}
				else if (currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView textView = (currentFocusedObject as TextView);
					new KeyboardWT(this, ref textView, false, true).Modal = true;
				}
			}
		}

		/// <summary>
		/// The button is disabled first and re-enabled only when the sender is an Entry or TextView
		/// that really holds focus; otherwise currentFocusedObject keeps its earlier value.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;
			if((sender.GetType() == typeof(Entry)) && (sender as Entry).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if ((sender.GetType() == typeof(TextView)) && (sender as TextView).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}

	}
}
