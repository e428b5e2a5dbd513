/*
 * Runs a dialog for rebinding delivery keyboard shortcuts. The shortcut config is read through
 * ConfigProvider, or filled with defaults when nothing is stored. It is shown as one
 * label-and-button row per BindingKey, in frames chosen by the key's name prefix. Clicking a row's
 * button arms it, and the next key release in the window writes that key into the button's
 * BindingKey. OK then saves the keys of every ButtonXD on screen, together with the check box
 * state. LoadData must run before MyBuild, because building reads _deliveryShortcutConfig, and
 * _selectedButton is the only link between the click handler and the key handler.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class DeliveryShortcutConfigUI : CommonFormUI
	{
		/// <summary>
		/// Config being shown; each row's button holds a reference to one of its BindingKey
		/// objects, so rebinding a button changes the key inside this list; reset replaces the
		/// whole object.
		/// </summary>
		private DeliveryShortcutConfig _deliveryShortcutConfig;
		/// <summary>
		/// Button waiting for a key press, or null when no button is armed.
		/// </summary>
		private ButtonXD _selectedButton;
		/// <summary>
		/// Holds all shortcut frames; kept in a field so reset can remove it from Content before
		/// building a new one.
		/// </summary>
		private	 HBox _mainHBox;
		private CheckButton _cbActive;

		public DeliveryShortcutConfigUI(Window parentForm) : base(parentForm, 1024, 768, "DeliveryShortcutConfigUI", string.Empty)
		{
			// Sets up the OK/Cancel frame first, because MyBuild packs widgets into the Content
			// and ContentButtons containers.
			Initialize(CommonFormUI.FormType.OkCancelForm, true);

			LoadData();
			MyBuild();

			// Hooked on the whole window, so a key released anywhere while a button is armed
			// reaches the handler.
			this.KeyReleaseEvent += new KeyReleaseEventHandler(DeliveryShortcutConfigUI_KeyReleaseEvent);
			
			ShowAll();
		}

		/// <summary>
		/// Only the first key release after arming is taken: if a modifier is released before the
		/// main key, the modifier itself becomes the bound key. The button is re-enabled and
		/// disarmed, so later releases change nothing, and RetVal is set in every case, marking
		/// each release as handled.
		/// </summary>
		private void DeliveryShortcutConfigUI_KeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			if (_selectedButton != null)
			{
				_selectedButton.BindingKey.KeyModifier = args.Event.State;
				_selectedButton.BindingKey.Key = args.Event.Key;
				
				_selectedButton.Label = _selectedButton.BindingKey.KeyText;
				_selectedButton.Sensitive = true;
				_selectedButton = null;
			}
			
			args.RetVal = true;
		}
		
		/// <summary>
		/// Exceptions are logged and not rethrown, so the form goes on with whatever
		/// _deliveryShortcutConfig holds at that moment.
		/// </summary>
		private void LoadData()
		{
			try
			{
				_deliveryShortcutConfig = new DeliveryShortcutConfig();
				ConfigProvider provider = new ConfigProvider();
				// A false result from Get means no stored config was loaded; only the key list
				// then falls back to the defaults.
				if (!provider.Get(_deliveryShortcutConfig))
				{	
					_deliveryShortcutConfig.BindingKeys = DeliveryShortcutConfig.GetDefault();
				}
			}
			catch(Exception ex)
			{
				Log.Write(ex);	
			}
		}
		
		/// <summary>
		/// Check box first, then the reset button in the button bar, then the shortcut grid below
		/// the check box.
		/// </summary>
		private void MyBuild()
		{		
			_cbActive = new CheckButton(Language.Translate(12001));
			Content.PackStart(_cbActive, false, false, 2);
			_cbActive.Active = _deliveryShortcutConfig.IsActive;
            
            XDctrButtonWT btReset = new XDctrButtonWT(ButtonType.Standard3);
            btReset.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtReset_Clicked);
            btReset.Text = Language.Translate(35550);
            ContentButtons.PackStart(btReset, false, false, 5);

			BuildContent();
		}
        
        /// <summary>
        /// Lays out four columns: client and order frames in the first, payment and finalization in
        /// the second, expedition in the third, and payments and delivery men in the fourth. Each
        /// BindingKey goes to the first frame whose prefix its Name starts with, compared
        /// case-insensitively under the current culture. A key matching no prefix gets no row, and
        /// since OK saves only keys found on buttons, such a key is left out of the saved config.
        /// </summary>
        public void BuildContent()
        {
            // Homogeneous box, so the four columns get equal widths whatever their contents.
            _mainHBox = new HBox(true, 1);
            
            VBox vBoxOne = new VBox();
            VBox vBoxTwo = new VBox();
            VBox vBoxThree = new VBox();
            VBox vBoxFour = new VBox();
            
            _mainHBox.PackStart(vBoxOne, false, false, 2);
            _mainHBox.PackStart(vBoxTwo, false, false, 2);
            _mainHBox.PackStart(vBoxThree, false, false, 2);
            _mainHBox.PackStart(vBoxFour, false, false, 2);
            
			Frame frTabClient = new Frame(Language.Translate(4235));
			SkinUtilsUI.Font.SetLabelFont(frTabClient.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			VBox vBoxTabClient = new VBox();
			frTabClient.Add(vBoxTabClient);
			vBoxOne.PackStart(frTabClient, false, false, 1);
			
			Frame frTabOrder = new Frame(Language.Translate(30278));
			SkinUtilsUI.Font.SetLabelFont(frTabOrder.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			VBox vBoxTabOrder = new VBox();
			frTabOrder.Add(vBoxTabOrder);
			vBoxOne.PackStart(frTabOrder, false, false, 1);
			
			Frame frTabPayment = new Frame(Language.Translate(36730));
			SkinUtilsUI.Font.SetLabelFont(frTabPayment.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			VBox vBoxTabPayment = new VBox();
			frTabPayment.Add(vBoxTabPayment);
			vBoxTwo.PackStart(frTabPayment, false, false, 1);

			Frame frTabExpedition = new Frame(Language.Translate(30154));
			SkinUtilsUI.Font.SetLabelFont(frTabExpedition.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			VBox vBoxTabExpedition = new VBox();
			frTabExpedition.Add(vBoxTabExpedition);
			vBoxThree.PackStart(frTabExpedition, false, false, 1);

			Frame frTabFinalization = new Frame(Language.Translate(20227));
			SkinUtilsUI.Font.SetLabelFont(frTabFinalization.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			VBox vBoxTabFinalization = new VBox();
			frTabFinalization.Add(vBoxTabFinalization);
			vBoxTwo.PackStart(frTabFinalization, false, false, 1);

			Frame frPayments = new Frame(Language.Translate(33967));
			SkinUtilsUI.Font.SetLabelFont(frPayments.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			VBox vBoxPayments = new VBox();
			frPayments.Add(vBoxPayments);
			vBoxFour.PackStart(frPayments, false, false, 1);

			Frame frDeliveryMans = new Frame(Language.Translate(14059));
			SkinUtilsUI.Font.SetLabelFont(frDeliveryMans.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			VBox vBoxDeliveryMans = new VBox();
			frDeliveryMans.Add(vBoxDeliveryMans);
			vBoxFour.PackStart(frDeliveryMans, false, false, 1);
			
			// Appended after the check box; after a reset the rebuilt grid is appended again at
			// the end of Content.
			Content.PackStart(_mainHBox, false, false, 1);

			// Rows appear within each frame in the order of the BindingKeys list.
			foreach (BindingKey bk in _deliveryShortcutConfig.BindingKeys)
			{
				if (bk.Name.StartsWith("TabClient", StringComparison.CurrentCultureIgnoreCase))
				{
					HBox hBoxButton = new HBox();
					Label lblButton = new Label(bk.ConfigLabel);
					lblButton.WidthRequest = ViewUtils.scale(130);
					lblButton.Xalign = 0;
					SkinUtilsUI.Font.SetLabelFont(lblButton, false, SkinUtilsUI.Font.FontSize.Paragraph1);
					ButtonXD btnButton = new ButtonXD();
					btnButton.Name = bk.Name;
					btnButton.WidthRequest = ViewUtils.scale(100);
					btnButton.HeightRequest = ViewUtils.scaleHeight(25);
					// Shares the config's BindingKey instance rather than a copy of its fields,
					// which is how key edits reach the list.
					btnButton.BindingKey = bk;
					btnButton.Label = bk.KeyText;
					btnButton.ButtonBorder = 1;
					// Uses the current skin's mouse-out colors as the button's resting look.
					btnButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut;
					btnButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
					btnButton.CanFocus = true;
					// Every row in every frame uses the same click handler, which arms the clicked
					// button.
					btnButton.Clicked += new ButtonXD.ClickedEventHandler(Button_Clicked);
					
					hBoxButton.PackStart(lblButton, false, false, 1);
					hBoxButton.PackStart(btnButton, false, false, 1);
					
					vBoxTabClient.PackStart(hBoxButton, false, false, 1);
				}
				else if (bk.Name.StartsWith("TabOrder", StringComparison.CurrentCultureIgnoreCase))
				{
					HBox hBoxButton = new HBox();
					Label lblButton = new Label(bk.ConfigLabel);
					lblButton.WidthRequest = ViewUtils.scale(130);
					lblButton.Xalign = 0;
					SkinUtilsUI.Font.SetLabelFont(lblButton, false, SkinUtilsUI.Font.FontSize.Paragraph1);
					ButtonXD btnButton = new ButtonXD();
					btnButton.Name = bk.Name;
					btnButton.WidthRequest = ViewUtils.scale(100);
					btnButton.HeightRequest = ViewUtils.scaleHeight(25);
					btnButton.BindingKey = bk;
					btnButton.Label = bk.KeyText;
					btnButton.ButtonBorder = 1;
					btnButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut;
					btnButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
					btnButton.Clicked += new ButtonXD.ClickedEventHandler(Button_Clicked);
					
					hBoxButton.PackStart(lblButton, false, false, 1);
					hBoxButton.PackStart(btnButton, false, false, 1);
					
					vBoxTabOrder.PackStart(hBoxButton, false, false, 1);
				}
				else if (bk.Name.StartsWith("TabPayment", StringComparison.CurrentCultureIgnoreCase))
				{
					HBox hBoxButton = new HBox();
					Label lblButton = new Label(bk.ConfigLabel);
					lblButton.WidthRequest = ViewUtils.scale(130);
					lblButton.Xalign = 0;
					SkinUtilsUI.Font.SetLabelFont(lblButton, false, SkinUtilsUI.Font.FontSize.Paragraph1);
					ButtonXD btnButton = new ButtonXD();
					btnButton.Name = bk.Name;
					btnButton.WidthRequest = ViewUtils.scale(100);
					btnButton.HeightRequest = ViewUtils.scaleHeight(25);
					btnButton.BindingKey = bk;
					btnButton.Label = bk.KeyText;
					btnButton.ButtonBorder = 1;
					btnButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut;
					btnButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
					btnButton.Clicked += new ButtonXD.ClickedEventHandler(Button_Clicked);
					
					hBoxButton.PackStart(lblButton, false, false, 1);
					hBoxButton.PackStart(btnButton, false, false, 1);
					
					vBoxTabPayment.PackStart(hBoxButton, false, false, 1);
				}
				else if (bk.Name.StartsWith("TabExpedition", StringComparison.CurrentCultureIgnoreCase))
				{
					HBox hBoxButton = new HBox();
					Label lblButton = new Label(bk.ConfigLabel);
					lblButton.WidthRequest = ViewUtils.scale(130);
					lblButton.Xalign = 0;
					SkinUtilsUI.Font.SetLabelFont(lblButton, false, SkinUtilsUI.Font.FontSize.Paragraph1);
					ButtonXD btnButton = new ButtonXD();
					btnButton.Name = bk.Name;
					btnButton.WidthRequest = ViewUtils.scale(100);
					btnButton.HeightRequest = ViewUtils.scaleHeight(25);
					btnButton.BindingKey = bk;
					btnButton.Label = bk.KeyText;
					btnButton.ButtonBorder = 1;
					btnButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut;
					btnButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
					btnButton.Clicked += new ButtonXD.ClickedEventHandler(Button_Clicked);
					
					hBoxButton.PackStart(lblButton, false, false, 1);
					hBoxButton.PackStart(btnButton, false, false, 1);
					
					vBoxTabExpedition.PackStart(hBoxButton, false, false, 1);
				}
				else if (bk.Name.StartsWith("TabFinalization", StringComparison.CurrentCultureIgnoreCase))
				{
					HBox hBoxButton = new HBox();
					Label lblButton = new Label(bk.ConfigLabel);
					lblButton.WidthRequest = ViewUtils.scale(130);
					lblButton.Xalign = 0;
					SkinUtilsUI.Font.SetLabelFont(lblButton, false, SkinUtilsUI.Font.FontSize.Paragraph1);
					ButtonXD btnButton = new ButtonXD();
					btnButton.Name = bk.Name;
					btnButton.WidthRequest = ViewUtils.scale(100);
					btnButton.HeightRequest = ViewUtils.scaleHeight(25);
					btnButton.BindingKey = bk;
					btnButton.Label = bk.KeyText;
					btnButton.ButtonBorder = 1;
					btnButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut;
					btnButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
					btnButton.Clicked += new ButtonXD.ClickedEventHandler(Button_Clicked);
					
					hBoxButton.PackStart(lblButton, false, false, 1);
					hBoxButton.PackStart(btnButton, false, false, 1);
					
					vBoxTabFinalization.PackStart(hBoxButton, false, false, 1);
				}
				else if (bk.Name.StartsWith("Payment_", StringComparison.CurrentCultureIgnoreCase))
				{
					// Payment_ and DeliveryMan_ rows use the same layout as the tab rows but go to
					// the fourth column.
					HBox hBoxButton = new HBox();
					Label lblButton = new Label(bk.ConfigLabel);
					lblButton.WidthRequest = ViewUtils.scale(130);
					lblButton.Xalign = 0;
					SkinUtilsUI.Font.SetLabelFont(lblButton, false, SkinUtilsUI.Font.FontSize.Paragraph1);
					ButtonXD btnButton = new ButtonXD();
					btnButton.Name = bk.Name;
					btnButton.WidthRequest = ViewUtils.scale(100);
					btnButton.HeightRequest = ViewUtils.scaleHeight(25);
					btnButton.BindingKey = bk;
					btnButton.Label = bk.KeyText;
					btnButton.ButtonBorder = 1;
					btnButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut;
					btnButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
					btnButton.Clicked += new ButtonXD.ClickedEventHandler(Button_Clicked);
					
					hBoxButton.PackStart(lblButton, false, false, 1);
					hBoxButton.PackStart(btnButton, false, false, 1);
					
					vBoxPayments.PackStart(hBoxButton, false, false, 1);
				}
				else if (bk.Name.StartsWith("DeliveryMan_", StringComparison.CurrentCultureIgnoreCase))
				{
					HBox hBoxButton = new HBox();
					Label lblButton = new Label(bk.ConfigLabel);
					lblButton.WidthRequest = ViewUtils.scale(130);
					lblButton.Xalign = 0;
					SkinUtilsUI.Font.SetLabelFont(lblButton, false, SkinUtilsUI.Font.FontSize.Paragraph1);
					ButtonXD btnButton = new ButtonXD();
					btnButton.Name = bk.Name;
					btnButton.WidthRequest = ViewUtils.scale(100);
					btnButton.HeightRequest = ViewUtils.scaleHeight(25);
					btnButton.BindingKey = bk;
					btnButton.Label = bk.KeyText;
					btnButton.ButtonBorder = 1;
					btnButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut;
					btnButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
					btnButton.Clicked += new ButtonXD.ClickedEventHandler(Button_Clicked);
					
					hBoxButton.PackStart(lblButton, false, false, 1);
					hBoxButton.PackStart(btnButton, false, false, 1);
					
					vBoxDeliveryMans.PackStart(hBoxButton, false, false, 1);
				}
			}
        }
        
        /// <summary>
        /// Drops the current grid and shows a fresh config holding only the default keys; the check
        /// box keeps its state and nothing is saved until OK. ShowAll is needed because newly built
        /// widgets stay hidden until shown.
        /// </summary>
        private void BtReset_Clicked(XDctrButtonWT button)
        {
            Content.Remove(_mainHBox);

            _deliveryShortcutConfig = new DeliveryShortcutConfig();
            _deliveryShortcutConfig.BindingKeys = DeliveryShortcutConfig.GetDefault();
            
            BuildContent();
            ShowAll();
        }
		
		private void Button_Clicked(ButtonXD button)
		{
			// Re-enables every ButtonContainer in the window, so clicking another button while one
			// is armed moves the selection.
			foreach (Gtk.Widget widget in WidgetUtil.GetElementsByType(this, typeof(ButtonContainer)))
			{
				widget.Sensitive = true;
			}
			
			// The disabled button marks which row waits for a key; the key handler enables it
			// again.
			button.Sensitive = false;
			_selectedButton = button;
		}
		
		/// <summary>
		/// Builds a new config from the on-screen buttons in widget-tree order and the check box
		/// state, and saves it. A success message appears only when Save returns true, a false
		/// result shows nothing, and an exception is logged and reported as an error. This override
		/// calls neither the base handler nor Destroy.
		/// </summary>
		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			List<BindingKey> listBindingKeys = new List<BindingKey>();
			
			foreach (ButtonContainer btnContainer in WidgetUtil.GetElementsByType(this, typeof(ButtonXD)))
			{
				listBindingKeys.Add(btnContainer.BindingKey);
			}
			
			DeliveryShortcutConfig deliveryShortcutConfig = new DeliveryShortcutConfig();
			deliveryShortcutConfig.IsActive = _cbActive.Active;
			deliveryShortcutConfig.BindingKeys = listBindingKeys;

			try
			{
				ConfigProvider provider = new ConfigProvider();
				if (provider.Save(deliveryShortcutConfig))
				{
					MessageDG.ShowSuccess(this, "", Language.Translate(33452));
				}
			}
			catch(Exception ex)
			{
				Log.Write(ex);	
				MessageDG.ShowError(this, "", Language.Translate(42527));
			}
		}

		/// <summary>
		/// Closing is left entirely to the base form.
		/// </summary>
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			base.FormButtonExit_Clicked(button);
		}
	}
}
