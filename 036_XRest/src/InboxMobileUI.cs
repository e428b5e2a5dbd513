/*
 * Modal, undecorated dialog that sends one inbox message to a single employee. MyBuild fills the
 * combo with the names in GlobalVars.GlobalListEmployee in list order and preloads the text view
 * with the given message. Send builds an InboxBE from the text and the employee at the same index,
 * stores it through InboxProvider and closes the dialog.
 */
using System;
using Gtk;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static XRest.SkinUtilsUI;

namespace XRest
{
	public class InboxMobileUI : Dialog
	{
		#region Variáveis e Constructors

		// Controles
		private ComboBox cbUser;
		/// <summary>
		/// Holds the message text. It is passed by ref to KeyboardWT so the on-screen keyboard can
		/// edit it.
		/// </summary>
		private TextView tv;
		
		public InboxMobileUI(Window parent, string message)
		{

			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterAlways; // Localização no centro do nível pai
			this.Modal = true; //anula as demais janelas enquanto esta estiver ativa
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			MyBuild(message);
		}
		#endregion

		#region Métodos

		private void MyBuild(string message)
		{
			this.SetSizeRequest(ViewUtils.scale(600),ViewUtils.scaleHeight(400));
			
			Fixed fixedBackground = new Fixed();
			Background.SetFixedBackgroundColor(fixedBackground, ViewUtils.scale(600), ViewUtils.scaleHeight(400));
			
			VBox box = new VBox();
			box.SetSizeRequest(ViewUtils.scale(600),ViewUtils.scaleHeight(400));
			box.BorderWidth = (uint)ViewUtils.scaleHeight(10);
			fixedBackground.Put (box, 0, 0);
			
			this.VBox.Add (fixedBackground);
		
			Label labelSendTo = new Label(RalnoRa.Utils.Localization.Language.Translate(8514));
			Font.SetLabelFont(labelSendTo, false, Font.FontSize.H2);

			Label labelComment = new Label(RalnoRa.Utils.Localization.Language.Translate(10325));
			Font.SetLabelFont(labelComment, false, Font.FontSize.H2);
			
			// Names are copied in list order, so the combo's Active index is also the index into
			// GlobalListEmployee used when sending.
			string[] listEmployee = new string[GlobalVars.GlobalListEmployee.Count ];

			for (int i = 0; i < GlobalVars.GlobalListEmployee.Count; i++)
			{
				listEmployee[i] = GlobalVars.GlobalListEmployee[i].Name;
			}

			this.cbUser = new ComboBox(listEmployee);

			this.cbUser.Active = 0;
			
			this.tv = new TextView();
			this.tv.SetSizeRequest(ViewUtils.scale(600),ViewUtils.scaleHeight(250));
			this.tv.Buffer.Text=(message);
			this.tv.ModifyFont(Pango.FontDescription.FromString ("Calibri "+ ViewUtils.scale(16).ToString()));
			
			XDctrButtonWT buttonSend = new XDctrButtonWT();
			buttonSend.Text = Language.Translate(12105);
			buttonSend.HeightRequest = ViewUtils.scaleHeight(40);
			buttonSend.Clicked += OnSendClickedEvent;
			
			XDctrButtonWT buttonDelete = new XDctrButtonWT(ButtonType.Close);
			buttonDelete.HeightRequest =ViewUtils.scaleHeight(40);
			// The Close button only destroys the dialog; nothing is stored.
			buttonDelete.Clicked += delegate 
			{
				this.OnDeleteEvent(null, null);
			};

			XDctrButtonWT buttonKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
			buttonKeyboard.HeightRequest =ViewUtils.scaleHeight(40);
			buttonKeyboard.Clicked += delegate
			{
				new KeyboardWT(this, ref tv, true, true); 
			};

			HBox hbox = new HBox();
			hbox.PackStart (labelSendTo, false, false, 5);
			hbox.PackEnd (this.cbUser, false, false, 5);
			hbox.PackEnd (labelComment, false, false, 5);
			HBox boxButton = new HBox();
			boxButton.PackStart (buttonKeyboard, false, false, 5);
			boxButton.PackEnd (buttonSend, false, false, 5);
			boxButton.PackEnd (buttonDelete, false, false, 5);
			box.PackStart (hbox, true, true, 5);
			box.PackStart (tv, true, true, 5);
			box.PackEnd (boxButton, true, true, 5);
			this.ShowAll();
		}

		protected void OnDeleteEvent (object sender, EventArgs args)
		{
			this.Destroy();
		}
		
		/// <summary>
		/// The message is always sent with High priority and Message type. Receiver is the chosen
		/// employee's Id as text, Sender is this terminal as read from IniFile, and the dialog
		/// closes right after the insert.
		/// </summary>
		private void OnSendClickedEvent(XDctrButtonWT sender)
		{
			InboxBE beInbox = new InboxBE();
			
			beInbox.CreationDate = DateTime.Now;
			beInbox.Message = this.tv.Buffer.Text;
			beInbox.MessageStatus = InboxBE.InboxMessageStatus.InboxMessageStatus_Sent;
			beInbox.MessageType = InboxBE.InboxMessageType.InboxMessageType_Message;
			beInbox.Priority = InboxBE.InboxMessagePriority.InboxMessagePriority_High;
			beInbox.Receiver = GlobalVars.GlobalListEmployee[cbUser.Active].Id.ToString();
			beInbox.Sender = IniFile.Terminal;
			beInbox.UserId = GlobalVars.GlobalEmployeeNumber;
			
			new InboxProvider().Insert(beInbox);
			
			OnDeleteEvent(null, null);
			
		}

		#endregion

		}
}
