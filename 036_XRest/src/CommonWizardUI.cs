/*
 * Turns a CommonFormUI into a step-by-step wizard. Pages live in a Notebook with hidden tabs, and
 * two lists hold each page's subtitle and icon at the same index as its notebook page. Adding or
 * removing a page, and Back/Next navigation, refresh the header label and icon and recompute which
 * of Back, Next and Finish are sensitive. The constructor must create the notebook before
 * WizardBuild packs it into Content.
 */
using System;
using Gtk;
using System.Collections.Generic;
using Font = XRest.SkinUtilsUI.Font;
using Gdk;

namespace XRest
{
	public class CommonWizardUI: CommonFormUI
	{
		private Notebook _noteBookPages;
		private Label _lbSubTitle;
		private Gtk.Image _iconImage;
		private List<string> _subTitlesArray;
		private List<Gdk.Pixbuf> _pixBufArray;

		public CommonWizardUI (Gtk.Window parentForm, int formWidth, int formHeight, string formName, string formTitle):
			base (parentForm, formWidth, formHeight, formName, formTitle)
		{
			base.Initialize(CommonFormUI.FormType.WizardForm, true);
			InitializeVariables ();
			WizardBuild ();
		}

		private void InitializeVariables()
		{
			// Tabs are hidden, so pages change only through the wizard buttons and the CurrentPage
			// property.
			_noteBookPages = new Notebook ();
			this._noteBookPages.CanFocus = true;
			this._noteBookPages.Name = "_noteBookPages";
			this._noteBookPages.CurrentPage = 0;
			this._noteBookPages.ShowTabs = false;
			_subTitlesArray = new List<string>();
			_pixBufArray = new List<Gdk.Pixbuf>();
		}

		private void WizardBuild()
		{
			Gtk.VBox vBox = new VBox ();
			Gtk.HBox hBoxTitle = new HBox ();
			_lbSubTitle = GetNewLabel ("SubTitle",-1, 0.0f, true, Font.FontSize.H2);
			_iconImage = new Gtk.Image ();

			hBoxTitle.PackStart (_lbSubTitle, true, true, 2);
			hBoxTitle.PackEnd (_iconImage, false, false, 2);
			vBox.PackStart (hBoxTitle, false, true, 2);
			vBox.PackStart (this._noteBookPages, true, true, 2);
			Content.Add (vBox);
			// All three buttons start disabled until AddPage recomputes them.
			FormButtonBack.Sensitive = false;
			FormButtonNext.Sensitive = false;
			FormButtonFinish.Sensitive = false;
		}

		public void AddPage(string subTitle, Gtk.Widget content, Gdk.Pixbuf iconPixBuf)
		{
			// A null is stored for pages without an icon, so the icon list stays index-aligned
			// with the subtitles and the notebook pages.
			if (iconPixBuf != null) {
				_iconImage.Pixbuf = iconPixBuf;
				_pixBufArray.Add (iconPixBuf);
			} else {
				_pixBufArray.Add (null);
			}
			_noteBookPages.Add (content);
			_subTitlesArray.Add (subTitle);
			UpdateSubTitle ();
			UpdateButtonsVisibility ();
		}

		public void RemovePage(int pageNumber)
		{
			_noteBookPages.RemovePage (pageNumber);
			// A negative number targets the last entry, matching how Notebook.RemovePage treats
			// -1; the range check leaves the lists unchanged when the number is out of range.
			int index = pageNumber < 0 ? _subTitlesArray.Count - 1 : pageNumber;
			if (index >= 0 && index < _subTitlesArray.Count) {
				_subTitlesArray.RemoveAt (index);
				_pixBufArray.RemoveAt (index);
			}
			UpdateSubTitle ();
			UpdateButtonsVisibility ();
		}

		public override void FormButtonNext_Clicked (XDctrButtonWT button)
		{
			// Notebook.NextPage does nothing on the last page; the refresh that follows re-applies
			// the header and buttons for whichever page is actually shown.
			if (_noteBookPages.CurrentPage < _noteBookPages.NPages) {
				_noteBookPages.NextPage ();
				UpdateSubTitle ();
				UpdateButtonsVisibility ();
			}
		}

		public override void FormButtonBack_Clicked (XDctrButtonWT button)
		{
			if (_noteBookPages.CurrentPage > 0) {
				_noteBookPages.PrevPage ();
				UpdateSubTitle ();
				UpdateButtonsVisibility ();
			}
		}

		private void UpdateSubTitle()
		{
			// For example, with three pages and page 1 shown, the header gets subtitle 1 and icon
			// 1. A notebook with no pages reports -1, and the second branch then shows entry 0 if
			// the lists still hold any.
			if (_noteBookPages.CurrentPage >= 0 && _noteBookPages.CurrentPage < _subTitlesArray.Count) {
				_lbSubTitle.LabelProp = _subTitlesArray [_noteBookPages.CurrentPage];
				_iconImage.Pixbuf = _pixBufArray [_noteBookPages.CurrentPage];
				return;
			}
			if (_noteBookPages.CurrentPage == -1 && _subTitlesArray.Count > 0) {
				_lbSubTitle.LabelProp = _subTitlesArray [0];
				_iconImage.Pixbuf = _pixBufArray [0];
			}
		}

		private void UpdateButtonsVisibility()
		{
			// With three pages, page 0 disables Back and Finish and enables Next, page 1 enables
			// Back and Next, and page 2 disables Next and enables Finish. With one page or none,
			// only Finish is enabled.
			if (_noteBookPages.NPages > 1) {
				if (_noteBookPages.CurrentPage == 0) {
					FormButtonBack.Sensitive = false;
					FormButtonNext.Visible = true;
				}
				if (_noteBookPages.CurrentPage > 0) {
					FormButtonBack.Sensitive = true;
				}
				if (_noteBookPages.CurrentPage == _noteBookPages.NPages - 1) {
					FormButtonNext.Sensitive = false;
					FormButtonFinish.Sensitive = true;
				} else {
					FormButtonNext.Sensitive = true;
					FormButtonFinish.Sensitive = false;
				}
			} else {
				FormButtonBack.Sensitive = false;
				FormButtonNext.Sensitive = false;
				FormButtonFinish.Sensitive = true;
			}
		}

		public int CurrentPage
		{
			get { return this._noteBookPages.CurrentPage; }
			// Setting this moves the notebook and then refreshes button sensitivity.
			set { this._noteBookPages.CurrentPage = value; UpdateButtonsVisibility ();}
		}
	}
}
