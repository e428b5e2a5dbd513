using System;
using Gtk;
using Gdk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Modal settings dialog for the mobile order devices. It loads two config entities in its
	/// constructor and shows them as five background colours, each with a swatch, along with a
	/// port, a combo choice and two check boxes. Three preset images overwrite the colours. OK
	/// validates the input and writes everything back, and Cancel discards it.
	/// </summary>
	public class MobileDevicesConfigUI : Gtk.Window
	{
		private Gtk.Window _parent;
		/// <summary>
		/// The provider fills configOrders and configKD in the constructor and saves the same two
		/// instances on OK. Preset clicks change configOrders only in memory until then.
		/// </summary>
		RalnoRa.Data.ConfigProvider ConfigProvider = new RalnoRa.Data.ConfigProvider();
		RalnoRa.Entities.XDOrdersGeneralConfigBE configOrders = new RalnoRa.Entities.XDOrdersGeneralConfigBE();
		RalnoRa.Entities.XDKDGeneralConfigBE configKD = new RalnoRa.Entities.XDKDGeneralConfigBE();

		private VBox mainVbox;
		private Gtk.Label labelTitle;
		/// <summary>
		/// Colour swatches. VisibleWindow is true so that ModifyBg paints the box's own window with
		/// the parsed colour, and RaiseProperties refreshes them from configOrders.
		/// </summary>
		private EventBox imgColor1;
		private EventBox imgColor2;
		private EventBox imgColor3;
		private EventBox imgColor4;
		private EventBox imgColor5;

		/// <summary>
		/// Free text colour entries, normalised and length-checked in ButtonOk_ButtonClicked before
		/// they are copied into configOrders.
		/// </summary>
		private EntryXD txtBackgroundColor1;
		private EntryXD txtBackgroundColor2;
		private EntryXD txtBackgroundColor3;
		private EntryXD txtBackgroundColor4;
		private EntryXD txtBackgroundColor5;
		/// <summary>
		/// Shows and edits the port in the global X configuration, not a field of configOrders or
		/// configKD.
		/// </summary>
		private EntryXD txtPort;

		private Gtk.ComboBox comboShortNameToUse;
		private Gtk.CheckButton checkBoxMessages;
		private Gtk.CheckButton checkBoxPrint;

		private XDctrButtonWT buttonSave;
		private XDctrButtonWT buttonExit;

        public MobileDevicesConfigUI(Gtk.Window parentWindow) : base(Gtk.WindowType.Toplevel)
        {
			// Both entities must be loaded before RaiseProperties runs at the end of the
			// constructor, because it reads every displayed value from them.
			ConfigProvider.Get(configOrders);
			ConfigProvider.Get(configKD);

			this._parent = parentWindow;
			// TransientFor and Modal keep the dialog above its parent and block input to the
			// parent while it is open.
			this.TransientFor = parentWindow;
			this.Modal = true;
			this.TypeHint = WindowTypeHint.Dialog;


			this.Name = "MobileDevicesConfigUI";
			this.Title = Language.Translate(40555);
			this.TypeHint = WindowTypeHint.Dialog;
			this.WindowPosition = WindowPosition.CenterOnParent;
			this.BorderWidth = ((uint)(3));
			// Without decorations there is no title bar close button, so the Save and Cancel
			// buttons are the only ways out here.
			this.Decorated = false;
			this.WidthRequest = ViewUtils.scale(450);
			this.HeightRequest = ViewUtils.scaleHeight(620);
			this.AllowGrow = false;


			Gtk.Fixed container = new Gtk.Fixed();
			// The Fixed container carries the skin background at the same scaled size as the
			// window, and mainVbox is placed on it at the origin.
			SkinUtilsUI.Background.SetFixedBackgroundColor(container, ViewUtils.scale(450), ViewUtils.scaleHeight(620));
			this.Add(container);

			mainVbox = new VBox();
			mainVbox.WidthRequest = ViewUtils.scale(450);
			mainVbox.HeightRequest = ViewUtils.scaleHeight(620);
			this.mainVbox.BorderWidth = ((uint)(20));
			container.Put(mainVbox, 0, 0);

			labelTitle = new Gtk.Label();
			labelTitle.LabelProp = Language.Translate(40721);
			labelTitle.Xalign = 0.5F;
			labelTitle.HeightRequest = ViewUtils.scaleHeight(45);
			labelTitle.ModifyFont(FontDescription.FromString("Sans Bold " + ViewUtils.scale(14).ToString()));
			SkinUtilsUI.Font.SetLabelFontColor(labelTitle);
			mainVbox.PackStart(labelTitle, false, false, 3);

			HBox colorBox = new HBox();
			HBox colorBoxLeft = new HBox();
			// Unscaled width, unlike most sizes here, which go through ViewUtils.scale.
			colorBoxLeft.WidthRequest = 165;

			// The first of three preset thumbnails. EventBox still gets button releases with
			// VisibleWindow false, and each handler replaces all five colours and redraws through
			// RaiseProperties.
			EventBox ebox = new EventBox();
			ebox.HeightRequest = 55;
			ebox.VisibleWindow = false;
			ebox.ButtonReleaseEvent += DefaultColor1_Clicked;
			Gtk.Image img = new Gtk.Image();
			img.Pixbuf = ResourceManagerUtil.GetPixbuf("diverse.orders-default-1.jpg");
			ebox.Add(img);
			colorBoxLeft.PackStart(ebox, false, false, 5);

			ebox = new EventBox();
			ebox.VisibleWindow = false;
			ebox.ButtonReleaseEvent += DefaultColor2_Clicked;
			img = new Gtk.Image();
			img.Pixbuf = ResourceManagerUtil.GetPixbuf("diverse.orders-default-2.jpg");
			ebox.Add(img);
			colorBoxLeft.PackStart(ebox, false, false, 5);

			ebox = new EventBox();
			ebox.VisibleWindow = false;
			ebox.ButtonReleaseEvent += DefaultColor3_Clicked;
			img = new Gtk.Image();
			img.Pixbuf = ResourceManagerUtil.GetPixbuf("diverse.orders-default-3.jpg");
			ebox.Add(img);
			colorBoxLeft.PackStart(ebox, false, false, 5);

			colorBox.PackStart(colorBoxLeft, true, false, 5);

			mainVbox.PackStart(colorBox, false, false, 0);


			colorBox = new HBox();
			Gtk.Label labelColorInfo = new Gtk.Label(Language.Translate(40556) + "\n");
            colorBox.PackStart(labelColorInfo, true, false, 3);
			mainVbox.PackStart(colorBox, false, false, 0);

			colorBox = new HBox();

			Gtk.Label labelBg1 = new Gtk.Label(Language.Translate(42871));
			Gtk.Label labelBg1Info = new Gtk.Label();
			labelBg1Info.Text =  Language.Translate(39122) + " 1:";
			labelBg1Info.Xalign = 0;
			labelBg1Info.WidthRequest = ViewUtils.scale(50);
			txtBackgroundColor1 = new EntryXD();
			txtBackgroundColor1.HasFrame = true;
			txtBackgroundColor1.WidthRequest = ViewUtils.scale(80);
			// The swatch is left without a colour here, and RaiseProperties sets it after ShowAll.
			imgColor1 = new EventBox();
			imgColor1.HeightRequest = 30;
			imgColor1.WidthRequest = 30;
			imgColor1.VisibleWindow = true;

			colorBox.PackStart(labelBg1Info,false,false,5);
			colorBox.PackStart(imgColor1, false, false, 0);
			colorBox.PackStart(txtBackgroundColor1,false,false,5);
			colorBox.PackStart(labelBg1,false,false,5);

			mainVbox.PackStart(colorBox, false, false, 3);

			colorBox = new HBox();

			Gtk.Label labelBg2 = new Gtk.Label(Language.Translate(42872));
			Gtk.Label labelBg2Info = new Gtk.Label();
			labelBg2Info.Text =  Language.Translate(39122) + " 2:";
			labelBg2Info.Xalign = 0;
			labelBg2Info.WidthRequest = ViewUtils.scale(50);
			txtBackgroundColor2 = new EntryXD();
			txtBackgroundColor2.HasFrame = true;
			txtBackgroundColor2.WidthRequest = ViewUtils.scale(80);
			imgColor2 = new EventBox();
			imgColor2.HeightRequest = 30;
			imgColor2.WidthRequest = 30;
			imgColor2.VisibleWindow = true;

			colorBox.PackStart(labelBg2Info,false,false,5);
			colorBox.PackStart(imgColor2, false, false, 0);
			colorBox.PackStart(txtBackgroundColor2,false,false,5);
			colorBox.PackStart(labelBg2,false,false,5);

			mainVbox.PackStart(colorBox, false, false, 3);

			colorBox = new HBox();

			Gtk.Label labelBg3 = new Gtk.Label(Language.Translate(42873));
			Gtk.Label labelBg3Info = new Gtk.Label();
			labelBg3Info.Text =  Language.Translate(39122) + " 3:";
			labelBg3Info.Xalign = 0;
			labelBg3Info.WidthRequest = ViewUtils.scale(50);
			txtBackgroundColor3 = new EntryXD();
			txtBackgroundColor3.HasFrame = true;
			txtBackgroundColor3.WidthRequest = ViewUtils.scale(80);
			imgColor3 = new EventBox();
			imgColor3.HeightRequest = 30;
			imgColor3.WidthRequest = 30;
			imgColor3.VisibleWindow = true;

			colorBox.PackStart(labelBg3Info,false,false,5);
			colorBox.PackStart(imgColor3, false, false, 0);
			colorBox.PackStart(txtBackgroundColor3,false,false,5);
			colorBox.PackStart(labelBg3,false,false,5);
			mainVbox.PackStart(colorBox, false, false, 3);

			colorBox = new HBox();

			Gtk.Label labelBg4 = new Gtk.Label(Language.Translate(42874));
			Gtk.Label labelBg4Info = new Gtk.Label();
			labelBg4Info.Text =  Language.Translate(39122) + " 4:";
			labelBg4Info.Xalign = 0;
			labelBg4Info.WidthRequest = ViewUtils.scale(50);
			txtBackgroundColor4 = new EntryXD();
			txtBackgroundColor4.HasFrame = true;
			txtBackgroundColor4.WidthRequest = ViewUtils.scale(80);
			imgColor4 = new EventBox();
			imgColor4.HeightRequest = 30;
			imgColor4.WidthRequest = 30;
			imgColor4.VisibleWindow = true;

			colorBox.PackStart(labelBg4Info,false,false,5);
			colorBox.PackStart(imgColor4, false, false, 0);
			colorBox.PackStart(txtBackgroundColor4,false,false,5);
			colorBox.PackStart(labelBg4,false,false,5);
			mainVbox.PackStart(colorBox, false, false, 3);

			colorBox = new HBox();

			Gtk.Label labelBg5 = new Gtk.Label(Language.Translate(42875));
			Gtk.Label labelBg5Info = new Gtk.Label();
			labelBg5Info.Text =  Language.Translate(39122) + " 5:";
			labelBg5Info.Xalign = 0;
			labelBg5Info.WidthRequest = ViewUtils.scale(50);
			txtBackgroundColor5 = new EntryXD();
			txtBackgroundColor5.HasFrame = true;
			txtBackgroundColor5.WidthRequest = ViewUtils.scale(80);
			imgColor5 = new EventBox();
			imgColor5.HeightRequest = 30;
			imgColor5.WidthRequest = 30;
			imgColor5.VisibleWindow = true;

			// Gives swatch 5 an initial black background, which RaiseProperties replaces with the
			// stored BackgroundColor5 once the constructor finishes.
			Gdk.Color newColor = Gdk.Color.Zero;
			Gdk.Color.Parse("#000000",ref newColor);
			imgColor5.ModifyBg(StateType.Normal, newColor);

			colorBox.PackStart(labelBg5Info,false,false,5);
			colorBox.PackStart(imgColor5, false, false, 0);
			colorBox.PackStart(txtBackgroundColor5,false,false,5);
			colorBox.PackStart(labelBg5,false,false,5);
			mainVbox.PackStart(colorBox, false, false, 3);

			colorBox = new HBox();
			// This label text is a literal, not a Language.Translate lookup like the other labels.
			Gtk.Label info = new Gtk.Label("Só altere se necessário.");
			Gtk.Label labelPort = new Gtk.Label();
			labelPort.Text =  Language.Translate(31031);
			labelPort.Xalign = 0;
			labelPort.WidthRequest = ViewUtils.scale(80);
			txtPort = new EntryXD();
			txtPort.HasFrame = true;
			txtPort.WidthRequest = ViewUtils.scale(80);
			colorBox.PackStart(labelPort,false,false,5);
			colorBox.PackStart(txtPort,false,false,5);
			colorBox.PackStart(info,false,false,5);
			mainVbox.PackStart(colorBox, false, false, 3);

			labelTitle = new Gtk.Label();
			labelTitle.LabelProp = Language.Translate(40557);
			labelTitle.Xalign = 0.5F;
			labelTitle.HeightRequest = ViewUtils.scaleHeight(45);
			labelTitle.ModifyFont(FontDescription.FromString("Sans Bold " + ViewUtils.scale(14).ToString()));
			SkinUtilsUI.Font.SetLabelFontColor(labelTitle);
			mainVbox.PackStart(labelTitle, false, false, 3);

			Gtk.Label labelShortname = new Gtk.Label(Language.Translate(40558) + ":");
			labelShortname.Xalign = 0;
			labelShortname.WidthRequest = 120;

			// The combo's Active index is what gets stored as configKD.PropertyToUse, so the order
			// of these items defines the meaning of the saved number: 0 is the first entry, 1 the
			// second, and so on.
			comboShortNameToUse = new ComboBoxEntry(new string[]{Language.Translate(70),Language.Translate(32100),"Idioma 2","Idioma 3","Idioma 4","Idioma 5",null});
			comboShortNameToUse.Active = 0;


			HBox pontosVendaBox3 = new HBox();
			pontosVendaBox3.PackStart(labelShortname, false, false, 6);
			pontosVendaBox3.PackStart(comboShortNameToUse, false, false, 6);

			mainVbox.PackStart(pontosVendaBox3, false, false, 6);

			checkBoxMessages = new Gtk.CheckButton();

			// The messages option can only be toggled when the global inbox is activated. Its
			// stored value is still loaded into it and saved from it either way.
			if (RalnoRa.Utils.GlobalVars.GlobalInboxConfigBE.ActivateInbox){
				checkBoxMessages.Sensitive = true;
			}else{
				checkBoxMessages.Sensitive = false;
			}


			checkBoxMessages.Label = Language.Translate(40559);

			colorBox = new HBox();
			colorBox.PackStart(checkBoxMessages,false,false,6);
			mainVbox.PackStart(colorBox, false, false, 6);

			checkBoxPrint = new Gtk.CheckButton();
			checkBoxPrint.Label = Language.Translate(40588);
			colorBox = new HBox();
			colorBox.PackStart(checkBoxPrint,false,false,6);
			mainVbox.PackStart(colorBox, false, false, 6);
			
			HBox controlBox = new HBox();
			Gtk.Fixed nFixed = new Fixed();
			controlBox.PackStart(nFixed, true, true, 0);

			// The check buttons' Children[0] exist as labels only because their Label properties
			// were set above, so this call must stay after those assignments.
			SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[]{labelColorInfo,labelBg1,(Gtk.Label)checkBoxMessages.Children[0],(Gtk.Label)checkBoxPrint.Children[0],labelBg2,labelBg3,labelBg4,labelBg5,labelBg1Info,labelBg2Info,labelBg3Info,labelBg4Info,labelBg5Info,labelPort,info,labelShortname},false, SkinUtilsUI.Font.FontSize.Paragraph1);

			HBox saveBox = new HBox();
			// PackEnd fills from the right, so Save, packed first, ends up rightmost with Cancel
			// to its left.
			this.buttonSave = new XDctrButtonWT(ButtonType.Ok);
			this.buttonSave.HeightRequest = ViewUtils.scaleHeight(50);
			this.buttonSave.ButtonClicked += this.ButtonOk_ButtonClicked;
			saveBox.PackEnd(this.buttonSave, false, false, 0);

			this.buttonExit = new XDctrButtonWT(ButtonType.Cancel);
			this.buttonExit.HeightRequest = ViewUtils.scaleHeight(50);
			this.buttonExit.ButtonClicked += this.ButtonCancel_ButtonClicked;
			saveBox.PackEnd(this.buttonExit, false, false, 5);

			// Packing at the end of mainVbox keeps the button row at the bottom, below all the
			// PackStart rows.
			mainVbox.PackEnd(saveBox, false, false, 5);

			this.ShowAll();

            // Values are filled in only after every widget exists, since RaiseProperties writes
            // into all of them.
            RaiseProperties();

        }
		/// <summary>
		/// Copies the current entity values into the widgets. Each colour string goes to its entry
		/// and is parsed for its swatch, configKD drives the combo and check boxes, and the port
		/// comes from the global config. Because the presets call this too, a preset click also
		/// resets the combo, check boxes and port to their loaded values, discarding unsaved edits
		/// to them.
		/// </summary>
		private void RaiseProperties(){
			Gdk.Color newColor = Gdk.Color.Zero;
			txtBackgroundColor1.Text = configOrders.BackgroundColor1;
			// newColor is reset before each Parse so every swatch starts from Gdk.Color.Zero
			// rather than from the previous swatch's colour.
			newColor = Gdk.Color.Zero;
			Gdk.Color.Parse(configOrders.BackgroundColor1,ref newColor);
			imgColor1.ModifyBg(StateType.Normal, newColor);

			txtBackgroundColor2.Text = configOrders.BackgroundColor2;
			newColor = Gdk.Color.Zero;
			Gdk.Color.Parse(configOrders.BackgroundColor2,ref newColor);
			imgColor2.ModifyBg(StateType.Normal, newColor);

			txtBackgroundColor3.Text = configOrders.BackgroundColor3;
			newColor = Gdk.Color.Zero;
			Gdk.Color.Parse(configOrders.BackgroundColor3,ref newColor);
			imgColor3.ModifyBg(StateType.Normal, newColor);

			txtBackgroundColor4.Text = configOrders.BackgroundColor4;
			newColor = Gdk.Color.Zero;
			Gdk.Color.Parse(configOrders.BackgroundColor4,ref newColor);
			imgColor4.ModifyBg(StateType.Normal, newColor);

			txtBackgroundColor5.Text = configOrders.BackgroundColor5;
			newColor = Gdk.Color.Zero;
			Gdk.Color.Parse(configOrders.BackgroundColor5,ref newColor);
			imgColor5.ModifyBg(StateType.Normal, newColor);
		
			// Active takes a stored index, for example 1 selects the second combo item.
			comboShortNameToUse.Active = configKD.PropertyToUse;
			checkBoxMessages.Active = configKD.SendMessageToUser;
			checkBoxPrint.Active = configKD.PrintCompletedReceipt;

			// The port is read from global state rather than from configOrders or configKD.
			txtPort.Text = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultXDOrdersPort.ToString();
		}
		private void ButtonCancel_ButtonClicked(object sender, System.EventArgs args)
		{
			// Closes without saving. Preset changes live only in this dialog's configOrders
			// instance and are dropped with it.
			this.Destroy();

		}

		/// <summary>
		/// Each preset only assigns fixed hex strings into configOrders and redraws, and nothing is
		/// persisted until OK. All three presets set BackgroundColor4 to "#000000".
		/// </summary>
		private void DefaultColor1_Clicked(object sender, System.EventArgs args)
		{
			configOrders.BackgroundColor1 = "#203A43";
			configOrders.BackgroundColor2 = "#2C5364";
			configOrders.BackgroundColor3 = "#325F73";
			configOrders.BackgroundColor4 = "#000000";
			configOrders.BackgroundColor5 = "#325F73";
			RaiseProperties();
		}


		private void DefaultColor2_Clicked(object sender, System.EventArgs args)
		{
			configOrders.BackgroundColor1 = "#203A43";
			configOrders.BackgroundColor2 = "#560E69";
			configOrders.BackgroundColor3 = "#325F73";
			configOrders.BackgroundColor4 = "#000000";
			configOrders.BackgroundColor5 = "#325F73";
			RaiseProperties();
		}

		private void DefaultColor3_Clicked(object sender, System.EventArgs args)
		{
			configOrders.BackgroundColor1 = "#2C9CE0";
			configOrders.BackgroundColor2 = "#21E0D0";
			configOrders.BackgroundColor3 = "#2C9CE0";
			configOrders.BackgroundColor4 = "#000000";
			configOrders.BackgroundColor5 = "#2C9CE0";
			RaiseProperties();
		}
		
		/// <summary>
		/// Normalises and checks the colours, then stores them. It updates the port if it changed,
		/// saves both entities, and closes. Any exception thrown on the way is shown in an error
		/// dialog, and the window stays open for correction.
		/// </summary>
		private void ButtonOk_ButtonClicked(object sender, System.EventArgs args){

			try{


				// A six-character value without '#' gets the prefix, for example "203A43" becomes
				// "#203A43". A six-character value that already contains '#', such as "#203A4", is
				// left alone and then fails the length check below.
				if (!txtBackgroundColor1.Text.Contains("#") && txtBackgroundColor1.Text.Length == 6){
					txtBackgroundColor1.Text = "#" + txtBackgroundColor1.Text;
				}
				
				if (!txtBackgroundColor2.Text.Contains("#") && txtBackgroundColor2.Text.Length == 6){
					txtBackgroundColor2.Text = "#" + txtBackgroundColor2.Text;
				}
				
				if (!txtBackgroundColor3.Text.Contains("#") && txtBackgroundColor3.Text.Length == 6){
					txtBackgroundColor3.Text = "#" + txtBackgroundColor3.Text;
				}
				
				if (!txtBackgroundColor4.Text.Contains("#") && txtBackgroundColor4.Text.Length == 6){
					txtBackgroundColor4.Text = "#" + txtBackgroundColor4.Text;
				}
				
				if (!txtBackgroundColor5.Text.Contains("#") && txtBackgroundColor5.Text.Length == 6){
					txtBackgroundColor5.Text = "#" + txtBackgroundColor5.Text;
				}

				// Only the length is checked: 7 characters fits "#RRGGBB", and 9 is also accepted.
				// The first failing colour throws with its own message argument, so nothing below
				// it runs, and configOrders keeps its previous colours, although the entries may
				// already have gained a '#'.
				if (txtBackgroundColor1.Text.Length != 7 && txtBackgroundColor1.Text.Length != 9){
					
					throw new Exception(string.Format(Language.Translate(42905),Language.Translate(42910)));
				}
				if (txtBackgroundColor2.Text.Length != 7 && txtBackgroundColor2.Text.Length != 9){
					
					throw new Exception(string.Format(Language.Translate(42905),Language.Translate(42911)));
				}
				if (txtBackgroundColor3.Text.Length != 7 && txtBackgroundColor3.Text.Length != 9){
					
					throw new Exception(string.Format(Language.Translate(42905),Language.Translate(42912)));
				}
				if (txtBackgroundColor4.Text.Length != 7 && txtBackgroundColor4.Text.Length != 9){
					
					throw new Exception(string.Format(Language.Translate(42905),Language.Translate(42913)));
				}
				if (txtBackgroundColor5.Text.Length != 7 && txtBackgroundColor5.Text.Length != 9){
					
					throw new Exception(string.Format(Language.Translate(42905),Language.Translate(42914)));
				}

				// Reached only when all five colours passed, so configOrders is never left with a
				// mix of old and new colours from this click.
				configOrders.BackgroundColor1 = txtBackgroundColor1.Text;
				configOrders.BackgroundColor2 = txtBackgroundColor2.Text;
				configOrders.BackgroundColor3 = txtBackgroundColor3.Text;
				configOrders.BackgroundColor4 = txtBackgroundColor4.Text;
				configOrders.BackgroundColor5 = txtBackgroundColor5.Text;

				// The fallback argument is 0, and a result of 0 skips the port update. An entry
				// that yields 0, or the literal "0", leaves the current port as it is.
				int port = RalnoRa.Utils.StringUtils.StringToIntIgnoreErrors(txtPort.Text,0);

				if (port != 0){
					// The global value is changed, saved through XConfigMemoryHelper and followed
					// by a server restart only when the port actually differs. These steps run
					// before the ConfigProvider saves, so if those saves throw, the new port has
					// already been persisted.
					if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultXDOrdersPort != port){
						RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultXDOrdersPort = port;
						
						new RalnoRa.Data.XConfigMemoryHelper().Save(RalnoRa.Utils.GlobalVars.GlobalXConfigBE, false);
						MobileOrdersServer.Restart(false);
					}
				}
					
				
				// The check box and combo values are copied only here, which is why unsaved
				// toggles are lost when RaiseProperties reloads configKD after a preset click.
				configKD.PropertyToUse = comboShortNameToUse.Active;
				configKD.SendMessageToUser = checkBoxMessages.Active;
				configKD.PrintCompletedReceipt = checkBoxPrint.Active;

				// configKD is saved before configOrders, and the window is destroyed only after
				// both saves return without throwing.
				ConfigProvider.Save(configKD);
				ConfigProvider.Save(configOrders);

				this.Destroy();
				
			}catch(Exception e){

				// Shows the message of whichever step threw, including the translated colour
				// errors above, and leaves the dialog open.
				MessageDG.ShowError(RalnoRa.Utils.Localization.Language.Translate(65), e.Message);

			}
			

		}
		
	}
	

}
