/*
 * Modal, undecorated dialog that sends a news message, with a priority the user picks, to one
 * terminal or to every other terminal. MyBuild builds a priority combo and a terminal combo whose
 * first entry stands for all terminals, and preloads the text view with the given message. Send
 * turns the selection into one InboxBE per recipient, stores each one through a single
 * InboxProvider and closes the dialog.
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
	public class InboxUI : Dialog
	{
		#region Variáveis e Constructors

		// Controles
		private ComboBox cbPriority;
		/// <summary>
		/// Index 0 is the send-to-all entry; terminal i of GlobalListTerminals sits at index i + 1.
		/// </summary>
		private ComboBox cbTerminal;
		private TextView tv;
		
		public InboxUI(Window parent, string message)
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
			Label labelMsgType = new Label(RalnoRa.Utils.Localization.Language.Translate(14414));
			Font.SetLabelFont(labelMsgType, false, Font.FontSize.H2);
			Label labelComment = new Label(RalnoRa.Utils.Localization.Language.Translate(1007));
			Font.SetLabelFont(labelComment, false, Font.FontSize.H2);
			

			// The entry order sets the priority mapping used on send: index 0 is Low, 1 is Normal
			// and 2 is High.
			this.cbPriority = new ComboBox(new string[] {RalnoRa.Utils.Localization.Language.Translate(37513),RalnoRa.Utils.Localization.Language.Translate(63), RalnoRa.Utils.Localization.Language.Translate(62)});
			this.cbPriority.Active = 0;
			
			// One extra slot holds the all-terminals entry at index 0; for example, three
			// terminals give four entries.
			string[] lista = new string[GlobalVars.GlobalListTerminals.Count +1 ];
			lista[0] = RalnoRa.Utils.Localization.Language.Translate(14412);
			for (int i = 0; i < GlobalVars.GlobalListTerminals.Count; i++)
			{
				lista[i+1] = GlobalVars.GlobalListTerminals[i].Description;
			}
			this.cbTerminal = new ComboBox(lista);

			this.cbTerminal.Active = 0;
			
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
			hbox.PackEnd (this.cbTerminal, false, false, 5);
			hbox.PackEnd (labelComment, false, false, 5);
			hbox.PackEnd (this.cbPriority, false, false, 5);
			hbox.PackEnd (labelMsgType, false, false, 5);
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
		
		private void OnSendClickedEvent(XDctrButtonWT sender)
		{
			// One provider is reused for every insert.
			InboxProvider provider = new InboxProvider();
			
			// Enviar a todos
			if (this.cbTerminal.Active == 0)  
			{
				// Exceção: não enviar para o terminal que enviou a mensagem
				for (int i = 0; i <= GlobalVars.GlobalListTerminals.Count-1; i++)
				{	
					// The sending terminal is skipped. Example: with terminals A, B and C and this
					// terminal being B, two records are inserted, for A and C. Each record gets
					// its own CreationDate.
					if (IniFile.Terminal != GlobalVars.GlobalListTerminals[i].Id)
					{
						InboxBE beInbox = new InboxBE();
						beInbox.CreationDate = DateTime.Now;
						beInbox.Message = this.tv.Buffer.Text;
						beInbox.MessageStatus = InboxBE.InboxMessageStatus.InboxMessageStatus_Sent;
						beInbox.MessageType = InboxBE.InboxMessageType.InboxMessageType_News;
						
						switch (this.cbPriority.Active)
						{
							case 0:
								beInbox.Priority = InboxBE.InboxMessagePriority.InboxMessagePriority_Low;
								break;
							case 1:
								beInbox.Priority = InboxBE.InboxMessagePriority.InboxMessagePriority_Normal;
								break;
							case 2:
								beInbox.Priority = InboxBE.InboxMessagePriority.InboxMessagePriority_High;
								break;
						}
						
						beInbox.Receiver = GlobalVars.GlobalListTerminals[i].Id.ToString();
						beInbox.Sender = IniFile.Terminal;
						beInbox.UserId = GlobalVars.GlobalEmployeeNumber;
						provider.Insert(beInbox);
					}
				}
			}
			else
			// Terminal específico
			{
				InboxBE beInbox = new InboxBE();
				beInbox.CreationDate = DateTime.Now;
				beInbox.Message = this.tv.Buffer.Text;
				beInbox.MessageStatus = InboxBE.InboxMessageStatus.InboxMessageStatus_Sent;
				beInbox.MessageType = InboxBE.InboxMessageType.InboxMessageType_News;
				
				switch (this.cbPriority.Active)
				{
					case 0:
						beInbox.Priority = InboxBE.InboxMessagePriority.InboxMessagePriority_Low;
						break;
					case 1:
						beInbox.Priority = InboxBE.InboxMessagePriority.InboxMessagePriority_Normal;
						break;
					case 2:
						beInbox.Priority = InboxBE.InboxMessagePriority.InboxMessagePriority_High;
						break;
				}
				
				// Subtracting 1 removes the offset of the all-terminals entry, so combo index 2
				// picks GlobalListTerminals[1]. This branch does not skip the sending terminal.
				beInbox.Receiver = GlobalVars.GlobalListTerminals[this.cbTerminal.Active -1].Id.ToString();
				beInbox.Sender = IniFile.Terminal;
				beInbox.UserId = GlobalVars.GlobalEmployeeNumber;
				provider.Insert(beInbox);
			}
			
			// The dialog closes after sending in either branch.
			this.OnDeleteEvent(null, null);
			
		}

		#endregion

		}
}
