/*
 * Shows a modal, undecorated utility window for one file: the file's text is read, turned into a
 * region list by PrinterFixedBO, and each region is shown as a check button. On save, the check
 * states are copied back into the regions, the text is rebuilt from them, and the file is written
 * back to its original path. The _isChanged flag, set by any toggle, decides whether closing asks
 * to save first. InitializeLists must fill _regionList before MyBuild creates the check buttons
 * from it.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
	public class DokOptionsUI:Gtk.Window
	{
		private int formWidth = ViewUtils.scale(400);
		private int formHeight = ViewUtils.scaleHeight(400);
		/// <summary>
		/// Set only by a check button toggle and cleared at the end of MyBuild, so it reflects user
		/// edits only.
		/// </summary>
		private bool _isChanged;

		Window _parentWindow;
		Fixed fix;
		
		VBox mainVBox;
		VBox vboxContent;
		Gtk.Label labelTitle;
		Gtk.Label labelFilename;
		ScrolledWindow scroll;
		Gtk.Viewport viewport;
		XDctrButtonWT buttonSave;
		XDctrButtonWT buttonExit;
		
		
		string _completeDokPath;
		string _dokName;
		string _dokText;
		/// <summary>
		/// Index i in this list matches the numeric suffix of the check button named in MyBuild.
		/// </summary>
		List<DokRegionBE> _regionList;
		
		
		public DokOptionsUI(Gtk.Window parent, string completeDokPath):base(WindowType.Toplevel)
		{
			_parentWindow = parent;
			_completeDokPath = completeDokPath;
			this.InitializeLists();
			this.MyBuild();
		}
		
		/// <summary>
		/// The list is assigned before the try, so if reading or parsing throws, the error is
		/// logged and the window opens with no check buttons.
		/// </summary>
		public void InitializeLists()
		{
			_regionList = new List<DokRegionBE>();
			_dokName = System.IO.Path.GetFileName(_completeDokPath);
			_dokText = "";
			
			try
			{
				// The second argument lets the reader detect the encoding from a byte order mark.
				using (System.IO.StreamReader sr = new System.IO.StreamReader(_completeDokPath, true))
				{
					_dokText = sr.ReadToEnd();
				}
				
				_regionList = RalnoRa.Business.PrinterFixedBO.GetInstance().GetRegionList(_dokText);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		
		
		public void MyBuild()
        {
			Name = "XRest.DokOptionsUI";
			Title = Language.Translate(43591);
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = Gtk.WindowPosition.CenterOnParent;
			Modal = true;
			Decorated = false;
			BorderWidth = 3;
			Resizable = false;
			AllowGrow = false;

			this.TransientFor = _parentWindow;

			WidthRequest = formWidth;
			HeightRequest = formHeight;

			fix = new Fixed();
        	SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
			this.Add(fix);
			
			mainVBox = new VBox();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.HeightRequest = formHeight;
			mainVBox.WidthRequest = formWidth;
			
			labelTitle = new Label(Language.Translate(43593));
			SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(labelTitle, false, true, 6);
			
			labelFilename = new Label();
			SkinUtilsUI.Font.SetLabelFont(labelFilename, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelFilename.LabelProp = _dokName;
			mainVBox.PackStart(labelFilename, false, false, 6);
			
			
			HBox content = new HBox();
			
			scroll = new ScrolledWindow();
			scroll.Name = "ScroolBarLarge";
			viewport = new Viewport();
			viewport.ShadowType = ShadowType.None;
			scroll.Add(viewport);
			
			vboxContent = new VBox();
			
			for (int i = 0; i < _regionList.Count; i++)
			{
				CheckButton chk = new CheckButton();
				// The index is encoded in the name, so for example "chkTemp3" lets Save read back
				// 3 and update _regionList[3].
				chk.Name = "chkTemp" + i.ToString();
				chk.Active = _regionList[i].IsActive;
				chk.Label = _regionList[i].Description;
				chk.Toggled += delegate(object sender, EventArgs e) 
				{
					_isChanged = true;
				};
					
				vboxContent.PackStart(chk, false, false, 6);
			}
			
			viewport.Add(vboxContent);
			
			content.PackStart(scroll, true, true, 6);
			mainVBox.PackStart(content, true, true, 6);
			
			
			HBox hboxButtons = new HBox();
			// This empty expanding filler pushes the Close and Save buttons to the right edge.
			hboxButtons.PackStart(new Gtk.Fixed(), true, false, 6);
			buttonExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
			buttonExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ButtonExit_Clicked);
			hboxButtons.PackStart(buttonExit, false, false, 6);
			
			buttonSave = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
			buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ButtonSave_Clicked);
			hboxButtons.PackStart(buttonSave, false, false, 6);
			mainVBox.PackStart(hboxButtons, false, false, 6);
			
			fix.Put(mainVBox, 0, 0);
			
			ShowAll();
			
			// Clears the flag after the window is shown, so only later user toggles count as
			// changes.
			_isChanged = false;
        } 
		
		public void Save()
		{
			try
			{
				int pos = -1;
				
				// Every child is cast to CheckButton, which holds because vboxContent receives
				// only the check buttons added in MyBuild.
				foreach(CheckButton chk in vboxContent.Children)
				{
					if (chk != null)
					{
						pos = Convert.ToInt32(StringUtils.GetDigitsFromString(chk.Name));
					}
					
					_regionList[pos].IsActive = chk.Active;
				}
				
				// The text is rebuilt from the updated regions before saving, so the written file
				// matches the checked states.
				_dokText = RalnoRa.Business.PrinterFixedBO.GetInstance().UpdateRegionList(_dokText, _regionList);
				RalnoRa.Business.PrinterFixedBO.GetInstance().SaveDOK(_dokText, _completeDokPath, _regionList, true);

				Destroy ();
			}
			catch (Exception e)
			{
				Log.Write(e);
				// The error is rethrown after logging so that callers skip closing the window.
				throw;
			}
		}
		
		/// <summary>
		/// If nothing changed, or the user answers No, the window closes without saving. If Save
		/// throws after a Yes, the early return leaves the window open.
		/// </summary>
		void ButtonExit_Clicked (XDctrButtonWT button)
		{
           if (_isChanged && 
				MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(2116)) == MessageDG.MessageResponse.Yes)
			{
				try
				{
					this.Save();
				}
				catch (Exception)
				{
					return;
				}
			}
			
			Destroy ();
		}
		
		void ButtonSave_Clicked (XDctrButtonWT button)
		{
			try
			{
				this.Save();
				
				Destroy();
			}
			catch (Exception)
			{
			}
		}
	}
}
