/*
 * Runs a modal, undecorated dialog for choosing and editing a skin. At construction it scans the
 * skins folder for subfolders that hold a skin.cfg and turns each one into a SkinBE. It lists them
 * by name in a combo box and loads the entry whose name matches SkinUtilsUI.LoadedSkin into the
 * colour, font, offset and name widgets. Picking another entry makes that SkinBE the shared
 * SkinUtilsUI.LoadedSkin, and each colour button writes its pick straight into whatever object
 * LoadedSkin points to at that moment. Font, font colours, offset, name and creator reach
 * LoadedSkin only on Save, which passes the skin to SkinBO and records its folder name in IniFile;
 * Cancel points LoadedSkin back at SkinBO's own SkinBE and destroys the window.
 */
using System;
using Gdk;
using Gtk;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// The dialog returns no result value; its effects outside itself go through the static
	/// SkinUtilsUI.LoadedSkin, the SkinBO singleton, IniFile and the skin-selector window it can
	/// open.
	/// </summary>
	public class XDSkinsUI : Gtk.Window
	{
		#region Fields
		/// <summary>
		/// Set from the constructor argument, which is also used as TransientFor so the dialog
		/// stays above that window.
		/// </summary>
		public Gtk.Window ParentWindow;
		/// <summary>
		/// Filled once during construction. Combo entries are appended in the same order, so combo
		/// index i matches skinBEList[i], which WidgetInitialize relies on when it picks the active
		/// entry.
		/// </summary>
		private List<SkinBE> skinBEList;

		private Gtk.VBox vbox3;
		private Gtk.Label label1;
		private Gtk.Fixed fixed1;
		private Gtk.HBox hbox3;
		private Gtk.Label label2;
		/// <summary>
		/// Built with ComboBox.NewText, which AppendText and ActiveText need; entries are skin
		/// names only, so skins are matched back by name.
		/// </summary>
		private Gtk.ComboBox cmbSkinsList;
		private XDctrButtonWT button2744;
		private Gtk.Fixed fixed2;
		private NotebookXD notebook3;
		private Gtk.Table table4;
		private Gtk.Label label10;
		private Gtk.Label label11;
		private Gtk.Entry txtCreatorName;
		private Gtk.Entry txtSkinName;
		private Gtk.Label label12;
		private Gtk.VBox vbox4;
		private Gtk.HBox hbox6;
		private Gtk.Table table3;
		private Gtk.ColorButton cbBoxBorderColor;
		private Gtk.ColorButton cbBoxFirstColor;
		private Gtk.ColorButton cbBoxSecondColor;
		private Gtk.Label label13;
		private Gtk.Label label8;
		private Gtk.Label label9;
		private Gtk.Table table2;
		private Gtk.ColorButton cbBoxFontColor1;
		private Gtk.ColorButton cbBoxFontColor2;
		/// <summary>
		/// Its FontName may come back with a trailing size, which the Save handler strips before
		/// storing the name.
		/// </summary>
		private Gtk.FontButton fbBox;
		private Gtk.Label label3;
		private Gtk.Label label4;
		private Gtk.Label label7;
		private Gtk.HBox hbox7;
		private Gtk.Table table5;
		private Gtk.ColorButton cbButtonBgImage;
		private Gtk.ColorButton cbButtonBgLabel;
		private Gtk.ColorButton cbButtonBorder;
		private Gtk.ColorButton cbButtonFontColor;
		private Gtk.Label label14;
		private Gtk.Label label15;
		private Gtk.Label label16;
		private Gtk.Label labelOffset;
		private Gtk.Label label5;
		private Gtk.Table table8;
		private Gtk.ColorButton cbButtonBgImageOver;
		private Gtk.ColorButton cbButtonBgLabelOver;
		private Gtk.ColorButton cbButtonBorderOver;
		private Gtk.ColorButton cbButtonFontColorOver;
		private Gtk.Label label24;
		private Gtk.Label label25;
		private Gtk.Label label26;
		private Gtk.Label label27;
		private Gtk.Table table6;
		/// <summary>
		/// Preview button on the button-colours page. The mouse-out colour handlers repaint its
		/// event boxes directly, and the mouse-over handlers ask it to re-read its colours.
		/// </summary>
		private XDctrButtonWT btnXDctrExample;
		private Gtk.Label label6;
		private Gtk.Label label17;
		private Gtk.Table table7;
		private Gtk.ColorButton cbMessageErrorColor;
		private Gtk.ColorButton cbMessageExclaColor;
		private Gtk.ColorButton cbMessageInfoColor;
		private Gtk.ColorButton cbMessageQuestColor;
		private Gtk.ColorButton cbMessageSuceColor;
		private Gtk.Label label18;
		private Gtk.Label label19;
		private Gtk.Label label20;
		private Gtk.Label label22;
		private Gtk.Label label23;
		private Gtk.Label label21;
		private Gtk.Fixed fixed4;
		private Gtk.HBox hbox1;
		private XDctrButtonWT button162;
		private Gtk.Fixed fixed3;
		private XDctrButtonWT button164;
		private XDctrButtonWT button163;
		/// <summary>
		/// Spin button limited to 0..20 in steps of 1; its value is copied into the skin only on
		/// Save.
		/// </summary>
		private Gtk.SpinButton txtOffset;

		#endregion

		#region Constructor
		public XDSkinsUI(Gtk.Window parentWindow) : base(Gtk.WindowType.Toplevel)
		{
			// Build must run first because it creates every widget field the following lines and
			// the initialize methods touch.
			this.Build();

			this.ParentWindow = parentWindow;
			// With no decorations, the dialog has no title bar of its own. Modal plus TransientFor
			// keeps input away from the parent window while it is open.
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterOnParent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.TransientFor = parentWindow;
			this.Modal = true;

			// The image is scaled to 34x34 with its aspect ratio kept, because the last Pixbuf
			// argument is true.
			btnXDctrExample.Image = new Gdk.Pixbuf(Constant.PathImageControls + "find.png", 34, 34, true);
			btnXDctrExample.Text = Language.Translate(2103);
			
			// The order matters. DataInitialize fills skinBEList before WidgetInitialize reads it.
			// WidgetBehavoir runs last, so the combo's Changed handler is not yet attached when
			// WidgetInitialize sets the active entry, and the first load happens only once.
			this.DataInitialize();
			this.WidgetInitialize();
			this.WidgetBehavoir();
		}
		#endregion

		#region Logic

		/// <summary>
		/// Matches by name against the combo's visible text. When several skins share a name,
		/// LastOrDefault returns the last of them. When no entry is active, ActiveText is null, no
		/// non-null name equals it, and null is returned; LoadSkinData then does nothing.
		/// </summary>
		private SkinBE GetSelectedSkin()
		{
			return skinBEList.Where(o => o.SkinName.Equals(cmbSkinsList.ActiveText)).LastOrDefault();
		}

		/// <summary>
		/// Replaces the list before loading. Calling it again would refill skinBEList without
		/// touching the combo entries already appended.
		/// </summary>
		private void DataInitialize()
		{
			skinBEList = new List<SkinBE>();

			LoadSkins();
		}

		private void LoadSkins()
		{
			// Directory.GetDirectories throws if Constant.PathSkins does not exist. Only direct
			// subfolders are searched, and they come back in whatever order the file system gives,
			// which becomes the combo order.
			var skinsDirs = Directory.GetDirectories(Constant.PathSkins, "*", SearchOption.TopDirectoryOnly);

			foreach(var skinDir in skinsDirs)
			{
				// A folder such as skins/Blue gives skins/Blue/skin.cfg, using the platform's
				// separator.
				var file = skinDir + System.IO.Path.DirectorySeparatorChar + "skin.cfg";

				// Folders without a skin.cfg are skipped silently, so the list can be shorter than
				// the number of folders.
				if(File.Exists(file))
				{
					// Each config file becomes one SkinBE through the SkinBO singleton; any
					// exception it throws during parsing propagates out of the constructor.
					skinBEList.Add(SkinBO.GetInstance().GenerateSkinBE(file));
				}
			}
		}

		private void WidgetInitialize()
		{
			// With UseSize off, the font button does not draw its label at the chosen font's size,
			// so a large font does not stretch the button.
			fbBox.UseSize = false;

			// Appends in list order, keeping combo indexes and list indexes aligned.
			foreach(var skin in skinBEList)
			{
				cmbSkinsList.AppendText(skin.SkinName);
			}

			// FindIndex returns -1 when no skin has the loaded skin's name, which leaves no active
			// entry. With duplicate names it returns the first match, while GetSelectedSkin
			// returns the last.
			cmbSkinsList.Active = skinBEList.FindIndex(o => o.SkinName.Equals(SkinUtilsUI.LoadedSkin.SkinName));

			// With no active entry GetSelectedSkin gives null and the widgets keep their Build
			// defaults.
			LoadSkinData(GetSelectedSkin());
		}

		/// <summary>
		/// Each handler reads SkinUtilsUI.LoadedSkin when the event fires, not when it is attached,
		/// so after a skin switch the edits go into the newly loaded SkinBE. GTK emits ColorSet
		/// only when the user picks a colour, so LoadSkinData setting the buttons' Color does not
		/// write back through these handlers.
		/// </summary>
		private void WidgetBehavoir()
		{
			// Switching entries loads the chosen SkinBE; any colour edits already made stay in the
			// previously loaded list entry in memory.
			cmbSkinsList.Changed += (sender, e) => LoadSkinData(GetSelectedSkin());

			// Box colours are written through a ref to the skin's SkinBox field, then the whole
			// window is redrawn, since this page has no separate box preview.
			cbBoxBorderColor.ColorSet += (sender, e) => LoadBoxExample(ref SkinUtilsUI.LoadedSkin.SkinBox.BorderColor, cbBoxBorderColor.Color);
			cbBoxFirstColor.ColorSet += (sender, e) => LoadBoxExample(ref SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor, cbBoxFirstColor.Color);
			cbBoxSecondColor.ColorSet += (sender, e) => LoadBoxExample(ref SkinUtilsUI.LoadedSkin.SkinBox.ForegroundColor, cbBoxSecondColor.Color);

			// Mouse-out colours also repaint the matching part of the preview: image area, label
			// area, and the background box for the border colour.
			cbButtonBgImage.ColorSet += (sender, e) => LoadButtonExample(ref SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut, cbButtonBgImage.Color, btnXDctrExample.ebImage);
			cbButtonBgLabel.ColorSet += (sender, e) => LoadButtonExample(ref SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut, cbButtonBgLabel.Color, btnXDctrExample.ebLabel);
			cbButtonBorder.ColorSet += (sender, e) => LoadButtonExample(ref SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut, cbButtonBorder.Color, btnXDctrExample.ebBackground);
			// The font colour needs no event box repaint, so it sets the skin field and the
			// preview's FontColor directly.
			cbButtonFontColor.ColorSet += (a, b) =>
			{
				SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor = cbButtonFontColor.Color;
				btnXDctrExample.FontColor = cbButtonFontColor.Color;
			};

			// Mouse-over colours are stored in the skin and the preview is asked to rebuild its
			// colour state through InicializeColorVars; no event box is repainted directly.
			cbButtonBgImageOver.ColorSet += (a, b) =>
			{
				SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOver = cbButtonBgImageOver.Color;
				btnXDctrExample.InicializeColorVars();
			};

			cbButtonBgLabelOver.ColorSet += (a, b) =>
			{
				SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver = cbButtonBgLabelOver.Color;
				btnXDctrExample.InicializeColorVars();
			};

			cbButtonBorderOver.ColorSet += (a, b) =>
			{
				SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOver = cbButtonBorderOver.Color;
				btnXDctrExample.InicializeColorVars();
			};
			// The preview's FontColor is set to the mouse-over colour, so it shows that colour
			// until the normal font colour is picked again.
			cbButtonFontColorOver.ColorSet += (a, b) =>
			{
				SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColorOver = cbButtonFontColorOver.Color;
				btnXDctrExample.FontColor = cbButtonFontColorOver.Color;
				btnXDctrExample.InicializeColorVars();
			};

			// Message colours are only stored in the skin; the dialog shows no preview for them.
			cbMessageInfoColor.ColorSet += (sender, e) => SkinUtilsUI.LoadedSkin.SkinMessage.InformationColor = cbMessageInfoColor.Color;
			cbMessageErrorColor.ColorSet += (sender, e) => SkinUtilsUI.LoadedSkin.SkinMessage.ErrorColor = cbMessageErrorColor.Color;
			cbMessageExclaColor.ColorSet += (sender, e) => SkinUtilsUI.LoadedSkin.SkinMessage.ExclamationColor = cbMessageExclaColor.Color;
			cbMessageQuestColor.ColorSet += (sender, e) => SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor = cbMessageQuestColor.Color;
			cbMessageSuceColor.ColorSet += (sender, e) => SkinUtilsUI.LoadedSkin.SkinMessage.SuccessColor = cbMessageSuceColor.Color;
		}

		/// <summary>
		/// previousColor is an alias for a field of the loaded skin, so the first assignment
		/// updates the skin itself; Gdk.Color is a struct, so the value is copied in. The event box
		/// is painted for the Normal state only, and ShowAll makes the preview redraw.
		/// </summary>
		private void LoadButtonExample(ref Gdk.Color previousColor, Gdk.Color newColor, EventBox evt)
		{
			previousColor = newColor;
			evt.ModifyBg(StateType.Normal, newColor);
			btnXDctrExample.ShowAll();
		}

		/// <summary>
		/// A null skin is ignored and both the widgets and LoadedSkin stay as they were. Otherwise
		/// the reference itself becomes LoadedSkin, not a copy, so later colour edits change this
		/// very SkinBE inside skinBEList, and coming back to it in the combo shows those edits.
		/// </summary>
		private void LoadSkinData(SkinBE skin)
		{
			if(skin != null)
			{
				SkinUtilsUI.LoadedSkin = skin;

				cbBoxFirstColor.Color = skin.SkinBox.BackgroundColor;
				cbBoxSecondColor.Color = skin.SkinBox.ForegroundColor;
				cbBoxBorderColor.Color = skin.SkinBox.BorderColor;

				// The spin button's range is 0..20, so a stored offset of 25 shows as 20, and 20
				// is what Save would write back.
				txtOffset.Value = skin.LabelOffset;

				cbButtonBgImage.Color = skin.SkinButton.ImageBackgroundColorMouseOut;
				cbButtonBgLabel.Color = skin.SkinButton.LabelBackgroundColorMouseOut;
				cbButtonBorder.Color = skin.SkinButton.BorderColorMouseOut;
				cbButtonFontColor.Color = skin.SkinButton.LabelFontColor;

				cbButtonBgImageOver.Color = skin.SkinButton.ImageBackgroundColorMouseOver;
				cbButtonBgLabelOver.Color = skin.SkinButton.LabelBackgroundColorMouseOver;
				cbButtonBorderOver.Color = skin.SkinButton.BorderColorMouseOver;
				cbButtonFontColorOver.Color = skin.SkinButton.LabelFontColorOver;

				// Reads through LoadedSkin, which at this point is the same object as skin.
				cbMessageInfoColor.Color = SkinUtilsUI.LoadedSkin.SkinMessage.InformationColor;
				cbMessageErrorColor.Color = SkinUtilsUI.LoadedSkin.SkinMessage.ErrorColor;
				cbMessageExclaColor.Color = SkinUtilsUI.LoadedSkin.SkinMessage.ExclamationColor;
				cbMessageQuestColor.Color = SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor;
				cbMessageSuceColor.Color = SkinUtilsUI.LoadedSkin.SkinMessage.SuccessColor;

				// The stored name carries no size, so the font button shows it at its default
				// size.
				fbBox.FontName = skin.SkinFontName;
				cbBoxFontColor1.Color = skin.SkinFontColor;
				cbBoxFontColor2.Color = skin.SkinFontColor2;

				txtSkinName.Text = skin.SkinName;
				txtCreatorName.Text = skin.SkinCreatorName;

				// Hiding and showing the window forces it to redraw with the new values.
				this.Hide();
				this.Show();
			}
		}

		/// <summary>
		/// Same aliasing as LoadButtonExample: the assignment updates the skin field, and the
		/// window is redrawn because no box preview widget is updated here.
		/// </summary>
		private void LoadBoxExample(ref Gdk.Color previousColor, Gdk.Color newColor)
		{
			previousColor = newColor;
			this.Hide();
			this.Show();
		}
		#endregion

		#region Events

		/// <summary>
		/// Passes null for the event args, which OnDeleteEvent never reads.
		/// </summary>
		protected void OnButton162Clicked(object sender)
		{
			OnDeleteEvent(this, null);
		}

		private void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			// Points LoadedSkin back at SkinBO's own SkinBE, so the list entries edited in this
			// dialog stop being the loaded skin. Edits that were not saved stay only in those
			// in-memory entries, which are dropped with the window.
			SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE;
			Destroy();
		}

		protected void OnButton164Clicked(object sender) 
		{
			// Builds a new SkinBE from only the name, creator and path, so every other field takes
			// the values that constructor gives. The list entry for this skin is left as it was;
			// picking it again in the combo reloads its old values.
			SkinUtilsUI.LoadedSkin = new SkinBE(SkinUtilsUI.LoadedSkin.SkinName,
												SkinUtilsUI.LoadedSkin.SkinCreatorName,
												SkinUtilsUI.LoadedSkin.SkinPath);

			LoadSkinData(SkinUtilsUI.LoadedSkin);
			this.Hide();
			this.Show();
		}

		protected void OnButton163Clicked(object sender) 
		{
			// Name, creator, font, font colours and offset have no live handlers, so they reach
			// the skin only here; the colours were already written while editing.
			SkinUtilsUI.LoadedSkin.SkinName = this.txtSkinName.Text;
			SkinUtilsUI.LoadedSkin.SkinCreatorName = this.txtCreatorName.Text;
			// The text after the last space is removed when it is a number, because the font
			// button's name may end with a size. For example, "Arial Bold 12" becomes "Arial Bold".
			// A name with no trailing size, such as "Arial" or "DejaVu Sans", is kept whole.
			int sizeIndex = this.fbBox.FontName.LastIndexOf(' ');
			double fontSize;
			// Parsing uses the invariant culture with NumberStyles.Float, so "Sans 10.5" also
			// becomes "Sans", while "Sans Bold" keeps its last word because "Bold" is not a
			// number.
			SkinUtilsUI.LoadedSkin.SkinFontName = (sizeIndex == -1 || !double.TryParse(this.fbBox.FontName.Substring(sizeIndex + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out fontSize)) ? this.fbBox.FontName : this.fbBox.FontName.Substring(0, sizeIndex);
			SkinUtilsUI.LoadedSkin.SkinFontColor = this.cbBoxFontColor1.Color;
			SkinUtilsUI.LoadedSkin.SkinFontColor2 = this.cbBoxFontColor2.Color;
			// ValueAsInt reads the spin button, so the stored offset is always an integer in
			// 0..20.
			SkinUtilsUI.LoadedSkin.LabelOffset = this.txtOffset.ValueAsInt;

			// IniFile is changed only after SaveSkin returns; if SaveSkin throws, the ini keeps
			// its previous skin.
			SkinBO.GetInstance().SaveSkin(SkinUtilsUI.LoadedSkin);
			// The ini stores the second-to-last path segment. "/x/skins/Blue/skin.cfg" gives
			// "Blue", and "/x/skins/Blue/" also gives "Blue" because the final piece is empty. A
			// path with no separator has one piece and aux[-1] throws IndexOutOfRangeException.
			// The window stays open after saving.
			string[] aux = SkinUtilsUI.LoadedSkin.SkinPath.Split(System.IO.Path.DirectorySeparatorChar);
			IniFile.Skin = aux[aux.Length - 2];
			IniFile.Save();
		}



		/// <summary>
		/// Opens the skin selector with this dialog as its parent and returns at once without
		/// waiting for it.
		/// </summary>
		protected void OnButton2744Clicked(object sender) 
		{
			XDSelectSkinUI ss = new XDSelectSkinUI(this);
			ss.ShowAll();
		}
		#endregion

		#region Designer

		/// <summary>
		/// Builds the layout in code and hooks up the four action buttons at the end. The window
		/// asks for 500x310, but its content is a 654x425 Fixed, and the default size is set to
		/// match that.
		/// </summary>
		protected virtual void Build()
		{
			this.WidthRequest = 500;
			this.HeightRequest = 310;
			this.Name = "XRest.XConfigXDSkinsDG";
			this.Title = Language.Translate(40724);

			// Rows from top: title, spacer, skin selector, spacer, notebook (positions 0 to 4),
			// then the button bar packed from the end.
			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			this.vbox3.BorderWidth = 15;

			this.label1 = new Gtk.Label();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = Language.Translate(40724);
			this.label1.UseMarkup = true;
			// The title uses the H1 size, and label2 below uses Paragraph1, both through
			// SkinUtilsUI.Font.
			SkinUtilsUI.Font.SetLabelFont(this.label1, true, SkinUtilsUI.Font.FontSize.H1);
			this.vbox3.Add(this.label1);
			Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.vbox3[this.label1]));
			w1.Position = 0;
			w1.Expand = false;
			w1.Fill = false;

			// An empty 10-pixel-high Fixed used only as vertical spacing; HasWindow false means it
			// draws nothing of its own.
			this.fixed1 = new Gtk.Fixed();
			this.fixed1.HeightRequest = 10;
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			this.vbox3.Add(this.fixed1);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.vbox3[this.fixed1]));
			w2.Position = 1;
			w2.Expand = false;
			w2.Fill = false;

			this.hbox3 = new Gtk.HBox();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;

			this.label2 = new Gtk.Label();
			this.label2.Name = "label2";
			this.label2.LabelProp = "Skin:";
			SkinUtilsUI.Font.SetLabelFont(this.label2, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			this.hbox3.Add(this.label2);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox3[this.label2]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;

			this.cmbSkinsList = Gtk.ComboBox.NewText();
			this.cmbSkinsList.WidthRequest = 520;
			this.cmbSkinsList.Name = "cmbSkinsList";
			this.hbox3.Add(this.cmbSkinsList);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox3[this.cmbSkinsList]));
			w4.Position = 1;
			w4.Expand = false;
			w4.Fill = false;

			// Search-type button; its click opens the skin selector window.
			this.button2744 = new XDctrButtonWT(ButtonType.Search);
			this.button2744.WidthRequest = 45;
			this.button2744.HeightRequest = 40;
			this.button2744.CanFocus = true;
			this.button2744.Name = "button2744";
			this.button2744.BorderWidth = 5;
			this.hbox3.Add(this.button2744);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox3[this.button2744]));
			w5.Position = 2;
			w5.Expand = false;
			w5.Fill = false;
			this.vbox3.Add(this.hbox3);
			Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox3]));
			w6.Position = 2;
			w6.Expand = false;
			w6.Fill = false;

			this.fixed2 = new Gtk.Fixed();
			this.fixed2.HeightRequest = 10;
			this.fixed2.Name = "fixed2";
			this.fixed2.HasWindow = false;
			this.vbox3.Add(this.fixed2);
			Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.vbox3[this.fixed2]));
			w7.Position = 3;
			w7.Expand = false;
			w7.Fill = false;

			// The notebook gets four pages in this order: skin name and creator, box colours and
			// font, button colours with preview, message colours.
			this.notebook3 = new NotebookXD();
			this.notebook3.CanFocus = true;
			this.notebook3.Name = "notebook3";

			// Children that set no attach values sit at row 0, column 0, so the skin name is on
			// row 0 and the creator on row 1.
			this.table4 = new Gtk.Table(2, 2, false);
			this.table4.Name = "table4";
			this.table4.RowSpacing = 6;
			this.table4.ColumnSpacing = 6;
			this.table4.BorderWidth = 5;

			this.label10 = new Gtk.Label();
			this.label10.Name = "label10";
			this.label10.LabelProp = Language.Translate(14330) + ":";
			this.table4.Add(this.label10);
			Gtk.Table.TableChild w8 = ((Gtk.Table.TableChild)(this.table4[this.label10]));
			w8.TopAttach = 1;
			w8.BottomAttach = 2;
			w8.XOptions = Gtk.AttachOptions.Fill;
			w8.YOptions = Gtk.AttachOptions.Fill;

			this.label11 = new Gtk.Label();
			this.label11.Name = "label11";
			this.label11.LabelProp = Language.Translate(103) + ":";
			this.table4.Add(this.label11);
			Gtk.Table.TableChild w9 = ((Gtk.Table.TableChild)(this.table4[this.label11]));
			w9.XOptions = Gtk.AttachOptions.Fill;
			w9.YOptions = Gtk.AttachOptions.Fill;

			this.txtCreatorName = new Gtk.Entry();
			this.txtCreatorName.CanFocus = true;
			this.txtCreatorName.Name = "txtCreatorName";
			this.txtCreatorName.IsEditable = true;
			// The invisible char shows only when an entry's Visibility is off; both entries here
			// show their text.
			this.txtCreatorName.InvisibleChar = '●';
			this.table4.Add(this.txtCreatorName);
			Gtk.Table.TableChild w10 = ((Gtk.Table.TableChild)(this.table4[this.txtCreatorName]));
			w10.TopAttach = 1;
			w10.BottomAttach = 2;
			w10.LeftAttach = 1;
			w10.RightAttach = 2;
			w10.YOptions = Gtk.AttachOptions.Fill;

			this.txtSkinName = new Gtk.Entry();
			this.txtSkinName.CanFocus = true;
			this.txtSkinName.Name = "txtSkinName";
			this.txtSkinName.IsEditable = true;
			this.txtSkinName.InvisibleChar = '●';
			this.table4.Add(this.txtSkinName);
			Gtk.Table.TableChild w11 = ((Gtk.Table.TableChild)(this.table4[this.txtSkinName]));
			w11.LeftAttach = 1;
			w11.RightAttach = 2;
			w11.YOptions = Gtk.AttachOptions.Fill;

			this.label12 = new Gtk.Label();
			this.label12.Name = "label12";
			this.label12.LabelProp = "Skin";
			// Only label12's text is passed to AddNewTab, with no icon; the label widget itself is
			// not packed into any container. label7, label17 and label21 below work the same way.
			this.notebook3.AddNewTab(this.label12.LabelProp, (Gdk.Pixbuf)null, this.table4);
			this.label12.ShowAll();

			this.vbox4 = new Gtk.VBox();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;

			this.hbox6 = new Gtk.HBox();
			this.hbox6.Name = "hbox6";
			this.hbox6.Spacing = 6;
			this.hbox6.BorderWidth = 5;

			// Declared with 3 rows, but the offset row attaches at rows 3..4, and a Gtk.Table
			// grows to fit. Row order: first colour, second colour, border colour, offset.
			this.table3 = new Gtk.Table(3, 2, false);
			this.table3.Name = "table3";
			this.table3.RowSpacing = 6;
			this.table3.ColumnSpacing = 6;

			this.cbBoxBorderColor = new Gtk.ColorButton();
			this.cbBoxBorderColor.HeightRequest = 40;
			this.cbBoxBorderColor.CanFocus = true;
			// The event mask lets the colour buttons receive press, release and drag events.
			this.cbBoxBorderColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbBoxBorderColor.Name = "cbBoxBorderColor";
			this.table3.Add(this.cbBoxBorderColor);
			Gtk.Table.TableChild w12 = ((Gtk.Table.TableChild)(this.table3[this.cbBoxBorderColor]));
			w12.TopAttach = 2;
			w12.BottomAttach = 3;
			w12.LeftAttach = 1;
			w12.RightAttach = 2;
			w12.XOptions = Gtk.AttachOptions.Fill;
			w12.YOptions = Gtk.AttachOptions.Fill;

			this.cbBoxFirstColor = new Gtk.ColorButton();
			this.cbBoxFirstColor.HeightRequest = 40;
			this.cbBoxFirstColor.CanFocus = true;
			this.cbBoxFirstColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbBoxFirstColor.Name = "cbBoxFirstColor";
			this.table3.Add(this.cbBoxFirstColor);
			Gtk.Table.TableChild w13 = ((Gtk.Table.TableChild)(this.table3[this.cbBoxFirstColor]));
			w13.LeftAttach = 1;
			w13.RightAttach = 2;
			w13.XOptions = Gtk.AttachOptions.Fill;
			w13.YOptions = Gtk.AttachOptions.Fill;

			this.cbBoxSecondColor = new Gtk.ColorButton();
			this.cbBoxSecondColor.HeightRequest = 40;
			this.cbBoxSecondColor.CanFocus = true;
			this.cbBoxSecondColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbBoxSecondColor.Name = "cbBoxSecondColor";
			this.table3.Add(this.cbBoxSecondColor);
			Gtk.Table.TableChild w14 = ((Gtk.Table.TableChild)(this.table3[this.cbBoxSecondColor]));
			w14.TopAttach = 1;
			w14.BottomAttach = 2;
			w14.LeftAttach = 1;
			w14.RightAttach = 2;
			w14.XOptions = Gtk.AttachOptions.Fill;
			w14.YOptions = Gtk.AttachOptions.Fill;

			this.label13 = new Gtk.Label();
			this.label13.Name = "label13";
			this.label13.Xalign = 0F;
			this.label13.LabelProp = Language.Translate(14331) + ":";
			this.table3.Add(this.label13);
			Gtk.Table.TableChild w15 = ((Gtk.Table.TableChild)(this.table3[this.label13]));
			w15.TopAttach = 2;
			w15.BottomAttach = 3;
			w15.XOptions = Gtk.AttachOptions.Fill;
			w15.YOptions = Gtk.AttachOptions.Fill;

			this.labelOffset = new Gtk.Label();
			this.labelOffset.Name = "labelOffset";
			this.labelOffset.Xalign = 0F;
			this.labelOffset.LabelProp = "Offset :";
			this.table3.Add(this.labelOffset);
			Gtk.Table.TableChild w16 = ((Gtk.Table.TableChild)(this.table3[this.labelOffset]));
			w16.TopAttach = 3;
			w16.BottomAttach = 4;
			w16.XOptions = Gtk.AttachOptions.Fill;
			w16.YOptions = Gtk.AttachOptions.Fill;

			// Arguments are minimum 0, maximum 20 and step 1.
			this.txtOffset = new Gtk.SpinButton(0D, 20D, 1D);
			this.txtOffset.CanFocus = true;
			this.txtOffset.Name = "txtOffset";
			this.txtOffset.Adjustment.PageIncrement = 10D;
			this.txtOffset.ClimbRate = 1D;
			this.txtOffset.Numeric = true;
			this.txtOffset.Value = 0D;
			this.table3.Add(this.txtOffset);
			Gtk.Table.TableChild w17 = ((Gtk.Table.TableChild)(this.table3[this.txtOffset]));
			w17.TopAttach = 3;
			w17.BottomAttach = 4;
			w17.LeftAttach = 1;
			w17.RightAttach = 2;
			w17.XOptions = Gtk.AttachOptions.Fill;
			w17.YOptions = Gtk.AttachOptions.Fill;

			this.label8 = new Gtk.Label();
			this.label8.Name = "label8";
			this.label8.Xalign = 0F;
			this.label8.LabelProp = Language.Translate(14332) + ":";
			this.table3.Add(this.label8);
			Gtk.Table.TableChild w18 = ((Gtk.Table.TableChild)(this.table3[this.label8]));
			w18.XOptions = Gtk.AttachOptions.Fill;
			w18.YOptions = Gtk.AttachOptions.Fill;

			this.label9 = new Gtk.Label();
			this.label9.Name = "label9";
			this.label9.Xalign = 0F;
			this.label9.LabelProp = Language.Translate(14333) + ":";
			this.table3.Add(this.label9);
			Gtk.Table.TableChild w19 = ((Gtk.Table.TableChild)(this.table3[this.label9]));
			w19.TopAttach = 1;
			w19.BottomAttach = 2;
			w19.XOptions = Gtk.AttachOptions.Fill;
			w19.YOptions = Gtk.AttachOptions.Fill;
			this.hbox6.Add(this.table3);
			Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(this.hbox6[this.table3]));
			w20.Position = 0;
			w20.Expand = false;
			w20.Fill = false;

			// Row 0 holds the font button, rows 1 and 2 the two font colours.
			this.table2 = new Gtk.Table(3, 2, false);
			this.table2.Name = "table2";
			this.table2.RowSpacing = 6;
			this.table2.ColumnSpacing = 6;

			this.cbBoxFontColor1 = new Gtk.ColorButton();
			this.cbBoxFontColor1.HeightRequest = 40;
			this.cbBoxFontColor1.CanFocus = true;
			this.cbBoxFontColor1.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbBoxFontColor1.Name = "cbBoxFontColor1";
			this.table2.Add(this.cbBoxFontColor1);
			Gtk.Table.TableChild w21 = ((Gtk.Table.TableChild)(this.table2[this.cbBoxFontColor1]));
			w21.TopAttach = 1;
			w21.BottomAttach = 2;
			w21.LeftAttach = 1;
			w21.RightAttach = 2;
			w21.XOptions = Gtk.AttachOptions.Fill;
			w21.YOptions = Gtk.AttachOptions.Fill;

			this.cbBoxFontColor2 = new Gtk.ColorButton();
			this.cbBoxFontColor2.HeightRequest = 40;
			this.cbBoxFontColor2.CanFocus = true;
			this.cbBoxFontColor2.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbBoxFontColor2.Name = "cbBoxFontColor2";
			this.table2.Add(this.cbBoxFontColor2);
			Gtk.Table.TableChild w22 = ((Gtk.Table.TableChild)(this.table2[this.cbBoxFontColor2]));
			w22.TopAttach = 2;
			w22.BottomAttach = 3;
			w22.LeftAttach = 1;
			w22.RightAttach = 2;
			w22.XOptions = Gtk.AttachOptions.Fill;
			w22.YOptions = Gtk.AttachOptions.Fill;

			this.fbBox = new Gtk.FontButton();
			this.fbBox.WidthRequest = 250;
			this.fbBox.HeightRequest = 40;
			this.fbBox.CanFocus = true;
			this.fbBox.Name = "fbBox";
			// "Arial" is only the starting value; LoadSkinData replaces it. ShowSize and ShowStyle
			// off keep size and style out of the button's label.
			this.fbBox.FontName = "Arial";
			this.fbBox.ShowSize = false;
			this.fbBox.ShowStyle = false;
			this.table2.Add(this.fbBox);
			Gtk.Table.TableChild w23 = ((Gtk.Table.TableChild)(this.table2[this.fbBox]));
			w23.LeftAttach = 1;
			w23.RightAttach = 2;
			w23.XOptions = Gtk.AttachOptions.Fill;
			w23.YOptions = Gtk.AttachOptions.Fill;

			this.label3 = new Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = Language.Translate(2107);
			this.table2.Add(this.label3);
			Gtk.Table.TableChild w24 = ((Gtk.Table.TableChild)(this.table2[this.label3]));
			w24.XOptions = Gtk.AttachOptions.Fill;
			w24.YOptions = Gtk.AttachOptions.Fill;

			this.label4 = new Gtk.Label();
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.label4.LabelProp = Language.Translate(14334) + " 1:";
			this.table2.Add(this.label4);
			Gtk.Table.TableChild w25 = ((Gtk.Table.TableChild)(this.table2[this.label4]));
			w25.TopAttach = 1;
			w25.BottomAttach = 2;
			w25.XOptions = Gtk.AttachOptions.Fill;
			w25.YOptions = Gtk.AttachOptions.Fill;

			// label4 is assigned a second time, so the field ends up holding the "2:" label. The
			// "1:" label created above stays packed in row 1 with no field referring to it.
			this.label4 = new Gtk.Label();
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.label4.LabelProp = Language.Translate(14334) + " 2:";
			this.table2.Add(this.label4);
			Gtk.Table.TableChild w26 = ((Gtk.Table.TableChild)(this.table2[this.label4]));
			w26.TopAttach = 2;
			w26.BottomAttach = 3;
			w26.XOptions = Gtk.AttachOptions.Fill;
			w26.YOptions = Gtk.AttachOptions.Fill;
			this.hbox6.Add(this.table2);
			Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.hbox6[this.table2]));
			w27.Position = 1;
			w27.Expand = false;
			w27.Fill = false;
			this.vbox4.Add(this.hbox6);
			Gtk.Box.BoxChild w28 = ((Gtk.Box.BoxChild)(this.vbox4[this.hbox6]));
			w28.Position = 0;
			w28.Expand = false;
			w28.Fill = false;

			this.label7 = new Gtk.Label();
			this.label7.Name = "label7";
			this.label7.LabelProp = Language.Translate(13543);
			this.notebook3.AddNewTab(this.label7.LabelProp, (Gdk.Pixbuf)null, this.vbox4);
			this.label7.ShowAll();

			this.hbox7 = new Gtk.HBox();
			this.hbox7.Name = "hbox7";
			this.hbox7.Spacing = 6;
			this.hbox7.BorderWidth = 5;

			// Mouse-out colours: label background row 0, image background row 1, border row 2,
			// font row 3.
			this.table5 = new Gtk.Table(4, 2, false);
			this.table5.Name = "table5";
			this.table5.RowSpacing = 6;
			this.table5.ColumnSpacing = 6;

			this.cbButtonBgImage = new Gtk.ColorButton();
			this.cbButtonBgImage.HeightRequest = 40;
			this.cbButtonBgImage.CanFocus = true;
			this.cbButtonBgImage.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonBgImage.Name = "cbButtonBgImage";
			this.table5.Add(this.cbButtonBgImage);
			Gtk.Table.TableChild w29 = ((Gtk.Table.TableChild)(this.table5[this.cbButtonBgImage]));
			w29.TopAttach = 1;
			w29.BottomAttach = 2;
			w29.LeftAttach = 1;
			w29.RightAttach = 2;
			w29.XOptions = Gtk.AttachOptions.Fill;
			w29.YOptions = Gtk.AttachOptions.Fill;

			this.cbButtonBgLabel = new Gtk.ColorButton();
			this.cbButtonBgLabel.HeightRequest = 40;
			this.cbButtonBgLabel.CanFocus = true;
			this.cbButtonBgLabel.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonBgLabel.Name = "cbButtonBgLabel";
			this.table5.Add(this.cbButtonBgLabel);
			Gtk.Table.TableChild w30 = ((Gtk.Table.TableChild)(this.table5[this.cbButtonBgLabel]));
			w30.LeftAttach = 1;
			w30.RightAttach = 2;
			w30.XOptions = Gtk.AttachOptions.Fill;
			w30.YOptions = Gtk.AttachOptions.Fill;

			this.cbButtonBorder = new Gtk.ColorButton();
			this.cbButtonBorder.HeightRequest = 40;
			this.cbButtonBorder.CanFocus = true;
			this.cbButtonBorder.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonBorder.Name = "cbButtonBorder";
			this.table5.Add(this.cbButtonBorder);
			Gtk.Table.TableChild w31 = ((Gtk.Table.TableChild)(this.table5[this.cbButtonBorder]));
			w31.TopAttach = 2;
			w31.BottomAttach = 3;
			w31.LeftAttach = 1;
			w31.RightAttach = 2;
			w31.XOptions = Gtk.AttachOptions.Fill;
			w31.YOptions = Gtk.AttachOptions.Fill;

			this.cbButtonFontColor = new Gtk.ColorButton();
			this.cbButtonFontColor.HeightRequest = 40;
			this.cbButtonFontColor.CanFocus = true;
			this.cbButtonFontColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonFontColor.Name = "cbButtonFontColor";
			this.table5.Add(this.cbButtonFontColor);
			Gtk.Table.TableChild w32 = ((Gtk.Table.TableChild)(this.table5[this.cbButtonFontColor]));
			w32.TopAttach = 3;
			w32.BottomAttach = 4;
			w32.LeftAttach = 1;
			w32.RightAttach = 2;
			w32.XOptions = Gtk.AttachOptions.Fill;
			w32.YOptions = Gtk.AttachOptions.Fill;

			this.label14 = new Gtk.Label();
			this.label14.Name = "label14";
			this.label14.Xalign = 0F;
			this.label14.LabelProp = Language.Translate(14335) + ":";
			this.table5.Add(this.label14);
			Gtk.Table.TableChild w33 = ((Gtk.Table.TableChild)(this.table5[this.label14]));
			w33.TopAttach = 1;
			w33.BottomAttach = 2;
			w33.XOptions = Gtk.AttachOptions.Fill;
			w33.YOptions = Gtk.AttachOptions.Fill;

			this.label15 = new Gtk.Label();
			this.label15.Name = "label15";
			this.label15.Xalign = 0F;
			this.label15.LabelProp = Language.Translate(14336) + ":";
			this.table5.Add(this.label15);
			Gtk.Table.TableChild w34 = ((Gtk.Table.TableChild)(this.table5[this.label15]));
			w34.XOptions = Gtk.AttachOptions.Fill;
			w34.YOptions = Gtk.AttachOptions.Fill;

			this.label16 = new Gtk.Label();
			this.label16.Name = "label16";
			this.label16.Xalign = 0F;
			this.label16.LabelProp = Language.Translate(14331) + ":";
			this.table5.Add(this.label16);
			Gtk.Table.TableChild w35 = ((Gtk.Table.TableChild)(this.table5[this.label16]));
			w35.TopAttach = 2;
			w35.BottomAttach = 3;
			w35.XOptions = Gtk.AttachOptions.Fill;
			w35.YOptions = Gtk.AttachOptions.Fill;

			this.label5 = new Gtk.Label();
			this.label5.Name = "label5";
			this.label5.Xalign = 0F;
			this.label5.LabelProp = Language.Translate(14334) + ":";
			this.table5.Add(this.label5);
			Gtk.Table.TableChild w36 = ((Gtk.Table.TableChild)(this.table5[this.label5]));
			w36.TopAttach = 3;
			w36.BottomAttach = 4;
			w36.XOptions = Gtk.AttachOptions.Fill;
			w36.YOptions = Gtk.AttachOptions.Fill;
			this.hbox7.Add(this.table5);
			Gtk.Box.BoxChild w37 = ((Gtk.Box.BoxChild)(this.hbox7[this.table5]));
			w37.Position = 0;
			w37.Expand = false;
			w37.Fill = false;

			// Mouse-over colours use the same rows as table5. Its four labels carry the literal
			// text "Clicado" rather than a translated string.
			this.table8 = new Gtk.Table(4, 2, false);
			this.table8.Name = "table8";
			this.table8.RowSpacing = 6;
			this.table8.ColumnSpacing = 6;

			this.cbButtonBgImageOver = new Gtk.ColorButton();
			this.cbButtonBgImageOver.HeightRequest = 40;
			this.cbButtonBgImageOver.CanFocus = true;
			this.cbButtonBgImageOver.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonBgImageOver.Name = "cbButtonBgImageOver";
			this.table8.Add(this.cbButtonBgImageOver);
			Gtk.Table.TableChild w38 = ((Gtk.Table.TableChild)(this.table8[this.cbButtonBgImageOver]));
			w38.TopAttach = 1;
			w38.BottomAttach = 2;
			w38.LeftAttach = 1;
			w38.RightAttach = 2;
			w38.XOptions = Gtk.AttachOptions.Fill;
			w38.YOptions = Gtk.AttachOptions.Fill;

			this.cbButtonBgLabelOver = new Gtk.ColorButton();
			this.cbButtonBgLabelOver.HeightRequest = 40;
			this.cbButtonBgLabelOver.CanFocus = true;
			this.cbButtonBgLabelOver.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonBgLabelOver.Name = "cbButtonBgLabelOver";
			this.table8.Add(this.cbButtonBgLabelOver);
			Gtk.Table.TableChild w39 = ((Gtk.Table.TableChild)(this.table8[this.cbButtonBgLabelOver]));
			w39.LeftAttach = 1;
			w39.RightAttach = 2;
			w39.XOptions = Gtk.AttachOptions.Fill;
			w39.YOptions = Gtk.AttachOptions.Fill;

			this.cbButtonBorderOver = new Gtk.ColorButton();
			this.cbButtonBorderOver.HeightRequest = 40;
			this.cbButtonBorderOver.CanFocus = true;
			this.cbButtonBorderOver.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonBorderOver.Name = "cbButtonBorderOver";
			this.table8.Add(this.cbButtonBorderOver);
			Gtk.Table.TableChild w40 = ((Gtk.Table.TableChild)(this.table8[this.cbButtonBorderOver]));
			w40.TopAttach = 2;
			w40.BottomAttach = 3;
			w40.LeftAttach = 1;
			w40.RightAttach = 2;
			w40.XOptions = Gtk.AttachOptions.Fill;
			w40.YOptions = Gtk.AttachOptions.Fill;

			this.cbButtonFontColorOver = new Gtk.ColorButton();
			this.cbButtonFontColorOver.HeightRequest = 40;
			this.cbButtonFontColorOver.CanFocus = true;
			this.cbButtonFontColorOver.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbButtonFontColorOver.Name = "cbButtonFontColorOver";
			this.table8.Add(this.cbButtonFontColorOver);
			Gtk.Table.TableChild w41 = ((Gtk.Table.TableChild)(this.table8[this.cbButtonFontColorOver]));
			w41.TopAttach = 3;
			w41.BottomAttach = 4;
			w41.LeftAttach = 1;
			w41.RightAttach = 2;
			w41.XOptions = Gtk.AttachOptions.Fill;
			w41.YOptions = Gtk.AttachOptions.Fill;

			this.label24 = new Gtk.Label();
			this.label24.Name = "label24";
			this.label24.Xalign = 0F;
			this.label24.LabelProp = "Clicado";
			this.table8.Add(this.label24);
			Gtk.Table.TableChild w42 = ((Gtk.Table.TableChild)(this.table8[this.label24]));
			w42.TopAttach = 3;
			w42.BottomAttach = 4;
			w42.XOptions = Gtk.AttachOptions.Fill;
			w42.YOptions = Gtk.AttachOptions.Fill;

			this.label25 = new Gtk.Label();
			this.label25.Name = "label25";
			this.label25.Xalign = 0F;
			this.label25.LabelProp = "Clicado";
			this.table8.Add(this.label25);
			Gtk.Table.TableChild w43 = ((Gtk.Table.TableChild)(this.table8[this.label25]));
			w43.TopAttach = 2;
			w43.BottomAttach = 3;
			w43.XOptions = Gtk.AttachOptions.Fill;
			w43.YOptions = Gtk.AttachOptions.Fill;

			this.label26 = new Gtk.Label();
			this.label26.Name = "label26";
			this.label26.Xalign = 0F;
			this.label26.LabelProp = "Clicado";
			this.table8.Add(this.label26);
			Gtk.Table.TableChild w44 = ((Gtk.Table.TableChild)(this.table8[this.label26]));
			w44.XOptions = Gtk.AttachOptions.Fill;
			w44.YOptions = Gtk.AttachOptions.Fill;

			this.label27 = new Gtk.Label();
			this.label27.Name = "label27";
			this.label27.Xalign = 0F;
			this.label27.LabelProp = "Clicado";
			this.table8.Add(this.label27);
			Gtk.Table.TableChild w45 = ((Gtk.Table.TableChild)(this.table8[this.label27]));
			w45.TopAttach = 1;
			w45.BottomAttach = 2;
			w45.XOptions = Gtk.AttachOptions.Fill;
			w45.YOptions = Gtk.AttachOptions.Fill;
			this.hbox7.Add(this.table8);
			Gtk.Box.BoxChild w46 = ((Gtk.Box.BoxChild)(this.hbox7[this.table8]));
			w46.Position = 1;
			w46.Expand = false;
			w46.Fill = false;

			// label6 takes row 0 and the preview row 1; the third row stays empty.
			this.table6 = new Gtk.Table(3, 1, false);
			this.table6.Name = "table6";
			this.table6.RowSpacing = 6;
			this.table6.ColumnSpacing = 6;

			// The preview gets its image and text in the constructor, after Build has returned.
			this.btnXDctrExample = new XDctrButtonWT();
			this.btnXDctrExample.WidthRequest = 205;
			this.btnXDctrExample.HeightRequest = 65;
			this.btnXDctrExample.Events = Gdk.EventMask.ButtonPressMask;
			this.btnXDctrExample.Name = "btnXDctrExample";
			this.btnXDctrExample.FontSize = 0;
			this.btnXDctrExample.UseSecondBorderLineColor = false;
			this.table6.Add(this.btnXDctrExample);
			Gtk.Table.TableChild w47 = ((Gtk.Table.TableChild)(this.table6[this.btnXDctrExample]));
			w47.TopAttach = 1;
			w47.BottomAttach = 2;
			w47.XOptions = Gtk.AttachOptions.Fill;
			w47.YOptions = Gtk.AttachOptions.Fill;

			this.label6 = new Gtk.Label();
			this.label6.Name = "label6";
			this.label6.Xalign = 0F;
			this.label6.LabelProp = Language.Translate(4222);
			this.table6.Add(this.label6);
			Gtk.Table.TableChild w48 = ((Gtk.Table.TableChild)(this.table6[this.label6]));
			w48.XOptions = Gtk.AttachOptions.Fill;
			w48.YOptions = Gtk.AttachOptions.Fill;
			this.hbox7.Add(this.table6);
			Gtk.Box.BoxChild w49 = ((Gtk.Box.BoxChild)(this.hbox7[this.table6]));
			w49.Position = 2;
			w49.Expand = false;
			w49.Fill = false;

			this.label17 = new Gtk.Label();
			this.label17.Name = "label17";
			this.label17.LabelProp = Language.Translate(13545);
			this.notebook3.AddNewTab(this.label17.LabelProp, (Gdk.Pixbuf)null, this.hbox7);
			this.label17.ShowAll();

			// Two label/button column pairs: columns 0-1 hold information, error and exclamation
			// in rows 0-2; columns 2-3 hold question and success in rows 0-1.
			this.table7 = new Gtk.Table(3, 4, false);
			this.table7.Name = "table7";
			this.table7.RowSpacing = 6;
			this.table7.ColumnSpacing = 6;
			this.table7.BorderWidth = 5;

			this.cbMessageErrorColor = new Gtk.ColorButton();
			this.cbMessageErrorColor.HeightRequest = 40;
			this.cbMessageErrorColor.CanFocus = true;
			this.cbMessageErrorColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbMessageErrorColor.Name = "cbMessageErrorColor";
			this.table7.Add(this.cbMessageErrorColor);
			Gtk.Table.TableChild w50 = ((Gtk.Table.TableChild)(this.table7[this.cbMessageErrorColor]));
			w50.TopAttach = 1;
			w50.BottomAttach = 2;
			w50.LeftAttach = 1;
			w50.RightAttach = 2;
			w50.XOptions = Gtk.AttachOptions.Fill;
			w50.YOptions = Gtk.AttachOptions.Fill;

			this.cbMessageExclaColor = new Gtk.ColorButton();
			this.cbMessageExclaColor.HeightRequest = 40;
			this.cbMessageExclaColor.CanFocus = true;
			this.cbMessageExclaColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbMessageExclaColor.Name = "cbMessageExclaColor";
			this.table7.Add(this.cbMessageExclaColor);
			Gtk.Table.TableChild w51 = ((Gtk.Table.TableChild)(this.table7[this.cbMessageExclaColor]));
			w51.TopAttach = 2;
			w51.BottomAttach = 3;
			w51.LeftAttach = 1;
			w51.RightAttach = 2;
			w51.XOptions = Gtk.AttachOptions.Fill;
			w51.YOptions = Gtk.AttachOptions.Fill;

			this.cbMessageInfoColor = new Gtk.ColorButton();
			this.cbMessageInfoColor.HeightRequest = 40;
			this.cbMessageInfoColor.CanFocus = true;
			this.cbMessageInfoColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbMessageInfoColor.Name = "cbMessageInfoColor";
			this.table7.Add(this.cbMessageInfoColor);
			Gtk.Table.TableChild w52 = ((Gtk.Table.TableChild)(this.table7[this.cbMessageInfoColor]));
			w52.LeftAttach = 1;
			w52.RightAttach = 2;
			w52.XOptions = Gtk.AttachOptions.Fill;
			w52.YOptions = Gtk.AttachOptions.Fill;

			this.cbMessageQuestColor = new Gtk.ColorButton();
			this.cbMessageQuestColor.HeightRequest = 40;
			this.cbMessageQuestColor.CanFocus = true;
			this.cbMessageQuestColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbMessageQuestColor.Name = "cbMessageQuestColor";
			this.table7.Add(this.cbMessageQuestColor);
			Gtk.Table.TableChild w53 = ((Gtk.Table.TableChild)(this.table7[this.cbMessageQuestColor]));
			w53.LeftAttach = 3;
			w53.RightAttach = 4;
			w53.XOptions = Gtk.AttachOptions.Fill;
			w53.YOptions = Gtk.AttachOptions.Fill;

			this.cbMessageSuceColor = new Gtk.ColorButton();
			this.cbMessageSuceColor.HeightRequest = 40;
			this.cbMessageSuceColor.CanFocus = true;
			this.cbMessageSuceColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cbMessageSuceColor.Name = "cbMessageSuceColor";
			this.table7.Add(this.cbMessageSuceColor);
			Gtk.Table.TableChild w54 = ((Gtk.Table.TableChild)(this.table7[this.cbMessageSuceColor]));
			w54.TopAttach = 1;
			w54.BottomAttach = 2;
			w54.LeftAttach = 3;
			w54.RightAttach = 4;
			w54.XOptions = Gtk.AttachOptions.Fill;
			w54.YOptions = Gtk.AttachOptions.Fill;

			this.label18 = new Gtk.Label();
			this.label18.Name = "label18";
			this.label18.Xalign = 0F;
			this.label18.LabelProp = Language.Translate(65) + ":";
			this.table7.Add(this.label18);
			Gtk.Table.TableChild w55 = ((Gtk.Table.TableChild)(this.table7[this.label18]));
			w55.TopAttach = 1;
			w55.BottomAttach = 2;
			w55.XOptions = Gtk.AttachOptions.Fill;
			w55.YOptions = Gtk.AttachOptions.Fill;

			this.label19 = new Gtk.Label();
			this.label19.Name = "label19";
			this.label19.Xalign = 0F;
			this.label19.LabelProp = Language.Translate(62) + ":";
			this.table7.Add(this.label19);
			Gtk.Table.TableChild w56 = ((Gtk.Table.TableChild)(this.table7[this.label19]));
			w56.XOptions = Gtk.AttachOptions.Fill;
			w56.YOptions = Gtk.AttachOptions.Fill;

			this.label20 = new Gtk.Label();
			this.label20.Name = "label20";
			this.label20.Xalign = 0F;
			this.label20.LabelProp = Language.Translate(63) + ":";
			this.table7.Add(this.label20);
			Gtk.Table.TableChild w57 = ((Gtk.Table.TableChild)(this.table7[this.label20]));
			w57.TopAttach = 2;
			w57.BottomAttach = 3;
			w57.XOptions = Gtk.AttachOptions.Fill;
			w57.YOptions = Gtk.AttachOptions.Fill;

			this.label22 = new Gtk.Label();
			this.label22.Name = "label22";
			this.label22.Xalign = 0F;
			this.label22.LabelProp = Language.Translate(64) + ":";
			this.table7.Add(this.label22);
			Gtk.Table.TableChild w58 = ((Gtk.Table.TableChild)(this.table7[this.label22]));
			w58.LeftAttach = 2;
			w58.RightAttach = 3;
			w58.XOptions = Gtk.AttachOptions.Fill;
			w58.YOptions = Gtk.AttachOptions.Fill;

			this.label23 = new Gtk.Label();
			this.label23.Name = "label23";
			this.label23.Xalign = 0F;
			this.label23.LabelProp = Language.Translate(67) + ":";
			this.table7.Add(this.label23);
			Gtk.Table.TableChild w59 = ((Gtk.Table.TableChild)(this.table7[this.label23]));
			w59.TopAttach = 1;
			w59.BottomAttach = 2;
			w59.LeftAttach = 2;
			w59.RightAttach = 3;
			w59.XOptions = Gtk.AttachOptions.Fill;
			w59.YOptions = Gtk.AttachOptions.Fill;

			this.label21 = new Gtk.Label();
			this.label21.Name = "label21";
			this.label21.LabelProp = Language.Translate(13544);
			this.notebook3.AddNewTab(this.label21.LabelProp, (Gdk.Pixbuf)null, this.table7);
			this.label21.ShowAll();
			// The notebook is the only vbox3 child with Expand and Fill set, so it takes any extra
			// height.
			this.vbox3.Add(this.notebook3);
			Gtk.Box.BoxChild w60 = ((Gtk.Box.BoxChild)(this.vbox3[this.notebook3]));
			w60.Position = 4;
			w60.Expand = true;
			w60.Fill = true;

			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;

			// PackEnd places each new button to the left of the ones packed before it, so the bar
			// reads, left to right: reset (button164), cancel (button162), save (button163).
			this.button163 = new XDctrButtonWT(ButtonType.Save);
			this.button163.HeightRequest = 40;
			this.button163.CanFocus = true;
			this.button163.Name = "button163";
			this.hbox1.PackEnd(this.button163, false, false, 3);

			this.button162 = new XDctrButtonWT(ButtonType.Cancel);
			this.button162.HeightRequest = 40;
			this.button162.CanFocus = true;
			this.button162.Name = "button162";
			this.hbox1.PackEnd(this.button162, false, false, 3);

			this.button164 = new XDctrButtonWT();
			this.button164.Text = Language.Translate(14337);
			this.button164.HeightRequest = 40;
			this.button164.CanFocus = true;
			this.button164.Name = "button164";
			this.hbox1.PackEnd(this.button164, false, false, 3);
			this.vbox3.Add(this.hbox1);
			Gtk.Box.BoxChild w61 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox1]));
			// PackType End keeps the button bar at the bottom of vbox3.
			w61.PackType = Gtk.PackType.End;
			w61.Position = 6;
			w61.Expand = false;
			w61.Fill = false;

			// The background Fixed is 654x425 and gets its background colour from SkinUtilsUI;
			// vbox3 is placed in it at its top-left corner.
			Gtk.Fixed fixedBackground = new Gtk.Fixed();
			fixedBackground.WidthRequest = 654;
			fixedBackground.HeightRequest = 425;
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, 654, 425);
			fixedBackground.Put(this.vbox3, 0, 0);
			this.Add(fixedBackground);

			this.DefaultWidth = 654;
			this.DefaultHeight = 425;
			// The notebook's height is set after it has been filled and packed; it asks for 225
			// pixels.
			this.notebook3.HeightRequest = 225;

			// XDctrButtonWT's Clicked passes only the sender, which is why the four handlers take
			// one parameter.
			this.button2744.Clicked += this.OnButton2744Clicked;
			this.button162.Clicked += this.OnButton162Clicked;
			this.button164.Clicked += this.OnButton164Clicked;
			this.button163.Clicked += this.OnButton163Clicked;
		}
		#endregion
	}
}
