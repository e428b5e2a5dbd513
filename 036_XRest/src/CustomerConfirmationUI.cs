/*
 * Shows one Entity's picture, name, Vat, phones and observations in a borderless modal dialog with
 * Cancel and OK buttons, so the caller can confirm the customer. The constructor stores the parent
 * window and entity, then MyBuild lays out the widgets inside a Fixed background and shows them.
 * Any property that SensitiveDataManager flags is masked with asterisks, or hidden in the case of
 * the picture. The outcome is read from SelectionCanceled once the dialog is gone.
 */
using System;
using Gdk;
using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace XRest
{
	public class CustomerConfirmationUI : Dialog
	{
		/// <summary>
		/// Used only as TransientFor, so the dialog stays above this window.
		/// </summary>
		private Gtk.Window _parentWindow = null;
		private Entity _currentEntity = null;
		/// <summary>
		/// Starts true, and each button sets it before destroying. If the window is closed by any
		/// other path, the value stays true and reads as a cancellation.
		/// </summary>
		public bool SelectionCanceled = true;
		
		/// <summary>
		/// Background container. mainVBox is placed in it at position 0,0.
		/// </summary>
		private Fixed fix = null;
		private VBox mainVBox = null;
		/// <summary>
		/// Scaled once at construction, then reused for the window, the background and the main box
		/// so that all three match in size.
		/// </summary>
		private int _formWidth = ViewUtils.scale(600);
		private int _formHeight = ViewUtils.scaleHeight(300);
		
		/// <summary>
		/// The entity must not be null, because MyBuild reads its members outside any try block.
		/// </summary>
		public CustomerConfirmationUI(Gtk.Window parentWindow, Entity entity)
		{
			_parentWindow = parentWindow;
			_currentEntity = entity;
			
			// Componentes Grãficos
			MyBuild();
		}
		
		// Components Grãficos
		public void MyBuild ()
		{
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            this.TransientFor = _parentWindow;
            this.TypeHint = WindowTypeHint.Dialog;
            // The dialog's built-in VBox is removed so that Add(fix) can make the Fixed the
            // window's single child.
            this.Remove(this.VBox);

            this.WidthRequest = _formWidth;
            this.HeightRequest = _formHeight;

            // Background form
            fix = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, _formWidth, _formHeight);
			this.Add(fix);
			
			// VBox principal
			mainVBox = new VBox();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.HeightRequest = _formHeight;
			mainVBox.WidthRequest = _formWidth;

			HBox hBoxCustomerInfo = new HBox();
			
			// Imagem
			Gtk.Image imgUser = new Gtk.Image();
			imgUser.HeightRequest = ViewUtils.scaleHeight(128);
			imgUser.WidthRequest = ViewUtils.scale(128);
			try
			{
				// A non-empty ThumbId loads the picture from the resource stream. Otherwise
				// PicturePath is loaded at 128x128 with the aspect ratio not preserved.
				if (!object.Equals(_currentEntity.ThumbId, Guid.Empty))
				{
					imgUser.Pixbuf = new Gdk.Pixbuf(new PictureResourceManager().GetImageStream(_currentEntity.ThumbId));
				}
				else
				{
					imgUser.Pixbuf = new Gdk.Pixbuf(_currentEntity.PicturePath, ViewUtils.scale(128), ViewUtils.scaleHeight(128), false);
				}
				// Turns a missing pixbuf into an exception so that the catch below falls back to
				// the default picture.
				if (imgUser.Pixbuf == null)
				{
					throw new Exception("invalid picture" + _currentEntity.PicturePath);
				}
			}
			catch (Exception ex)
			{
				// Loads the default picture. If that also fails, the image is left empty, and the
				// first exception is logged either way.
				try
				{
					imgUser.Pixbuf = new Gdk.Pixbuf(Constant.PathImageUsers + "default.png", ViewUtils.scale(128), ViewUtils.scaleHeight(128), false);

				}
				catch { }
				Log.Write(ex);
			}
			hBoxCustomerInfo.PackStart(imgUser, false, false, 6);
			// Only hides the image. The picture is still loaded above.
			imgUser.ChildVisible = !SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Picture");

			// Dados
			VBox vBoxLocalData = new VBox();

			//Customer's Name
			Label labelCustomerName = new Label();
			labelCustomerName.LabelProp = _currentEntity.Name;
			labelCustomerName.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFontColor(labelCustomerName, "");
			SkinUtilsUI.Font.SetLabelFont(labelCustomerName, false, SkinUtilsUI.Font.FontSize.H2);
			vBoxLocalData.PackStart(labelCustomerName, false, false, 6);
			// Masking replaces every character of the label with '*', so a name of "Ana" becomes
			// "***".
			if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Name"))
			{
				labelCustomerName.Text = new string('*', labelCustomerName.Text.Length);
			}
			//Customer's Vat
			Label labelCustomerVat = new Label();
			// The caption is part of the label text, so masking below hides it too: a label of "X
			// : 123" becomes seven asterisks.
			labelCustomerVat.LabelProp = Language.Translate(20002) + " : " + _currentEntity.Vat.ToString(); 
			labelCustomerVat.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFontColor(labelCustomerVat, "");
			SkinUtilsUI.Font.SetLabelFont(labelCustomerVat, false, SkinUtilsUI.Font.FontSize.H3);
			vBoxLocalData.PackStart(labelCustomerVat, false, false, 6);
			if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Vat"))
			{
				labelCustomerVat.Text = new string('*', labelCustomerVat.Text.Length);
			}
			//Customer's Phone1
			Label labelCustomerPhone1 = new Label();
			// A null or empty phone still shows the caption followed by " : ".
			labelCustomerPhone1.LabelProp = Language.Translate(2502) + " : " + (string.IsNullOrEmpty(_currentEntity.Phone1) ? "" : _currentEntity.Phone1); 
			labelCustomerPhone1.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFontColor(labelCustomerPhone1, "");
			SkinUtilsUI.Font.SetLabelFont(labelCustomerPhone1, false, SkinUtilsUI.Font.FontSize.H3);
			vBoxLocalData.PackStart(labelCustomerPhone1, false, false, 6);
			if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Phone1"))
			{
				labelCustomerPhone1.Text = new string('*', labelCustomerPhone1.Text.Length);
			}
			//Customer's MobilePhone1
			Label labelCustomerMobilePhone1 = new Label();
			labelCustomerMobilePhone1.LabelProp = Language.Translate(2503) + " : " + (string.IsNullOrEmpty(_currentEntity.MobilePhone1) ? "" : _currentEntity.MobilePhone1); 
			labelCustomerMobilePhone1.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFontColor(labelCustomerMobilePhone1, "");
			SkinUtilsUI.Font.SetLabelFont(labelCustomerMobilePhone1, false, SkinUtilsUI.Font.FontSize.H3);
			vBoxLocalData.PackStart(labelCustomerMobilePhone1, false, false, 6);
			if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "MobilePhone1"))
			{
				labelCustomerMobilePhone1.Text = new string('*', labelCustomerMobilePhone1.Text.Length);
			}

			//Customer's Observations
			Label labelObsCustomer = new Label();
			labelObsCustomer.LabelProp = string.IsNullOrEmpty(_currentEntity.Obs) ? "" : _currentEntity.Obs; 
			labelObsCustomer.Xalign = 0;
			// With wrapping off, long observations stay on one line. The expand flags give this
			// label any spare vertical space.
			labelObsCustomer.Wrap = false;
			SkinUtilsUI.Font.SetLabelFontColor(labelObsCustomer, "");
			SkinUtilsUI.Font.SetLabelFont(labelObsCustomer, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			vBoxLocalData.PackStart(labelObsCustomer, true, true, 6);
			if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Obs"))
			{
				labelObsCustomer.Text = new string('*', labelObsCustomer.Text.Length);
			}

			hBoxCustomerInfo.PackStart(vBoxLocalData, false, true, 6);

			mainVBox.PackStart(hBoxCustomerInfo, true, true, 6);
			

			#region Área dos Botões...
			
			HBox hBoxButtons = new HBox();
			// OK button
			XDctrButtonWT btnChange = new XDctrButtonWT(ButtonType.OK);
			btnChange.HeightRequest = ViewUtils.scaleHeight(45);
			// Clears the cancel flag before destroying, so a caller reading SelectionCanceled
			// afterwards sees a confirmation.
			btnChange.Clicked += (sender) => {
				SelectionCanceled = false;
				base.Destroy();
			};
			
			// Cancel button
			XDctrButtonWT btnCancel = new XDctrButtonWT(ButtonType.Cancel);
			btnCancel.HeightRequest = ViewUtils.scaleHeight(45);
			// Sets the flag again explicitly. Without it, the default true would give the same
			// result.
			btnCancel.Clicked += (sender) => {
				SelectionCanceled = true;
				base.Destroy();
			};
			
			// The empty Fixed expands and pushes both buttons to the right edge, with Cancel to
			// the left of OK.
			hBoxButtons.PackStart(new Fixed(), true, false, 6);
			hBoxButtons.PackStart(btnCancel, false, false, 6);
			hBoxButtons.PackStart(btnChange, false, false, 6);
			
			mainVBox.PackStart(hBoxButtons, false, false, 6);
			#endregion

			fix.Put(mainVBox, 0, 0);
			
            ShowAll();
		}
	}
}
