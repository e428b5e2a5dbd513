/*
 * A notification bar for an incoming call, with a caption, a message label and Cancel and Answer
 * buttons. A 700 ms GLib timer makes the caption blink by switching its background between two
 * skin colors on the GTK thread. The `_messageLabelBgColor` field holds the blink phase and also
 * acts as the stop signal, which is set when the widget is destroyed. Answer passes the stored
 * `IcBoxEvent` to the `DeliveryUI`, and Cancel clears that event and hides the bar.
 */
using System;
using Gtk;
using NLog;
using RalnoRa;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.PosDevices;
using System.Threading;

namespace XRest
{
	public class UscDeliveryIncomingCall : BinContainer
	{
		private Window _parent;
		private IcBoxEvent _icBoxEvent;
		private DeliveryUI _deliveryUI;

		private Label messageLabel;
		private XDctrButtonWT answerButton;
		private VBox mainVBox;
		private HBox mainHBox;
		private EventBox eventBoxMessage;
		private Label notify;
		private XDctrButtonWT cancelButton;
		/// <summary>
		/// Blink phase: 0 means the next tick paints the success color, 1 means it restores the
		/// normal color, and -1 means the widget is destroyed and blinking must stop.
		/// </summary>
		private int _messageLabelBgColor = 0;

		public UscDeliveryIncomingCall(Window parent, DeliveryUI deliveryUI)
		{
			_parent = parent;
			_deliveryUI = deliveryUI;

			answerButton = new XDctrButtonWT();
			mainVBox = new VBox(false, 5);
			mainHBox = new HBox(false, 5);

			eventBoxMessage = new EventBox();
			notify = new Label(" " + Language.Translate(42515) + " ");
			notify.ModifyFont(Pango.FontDescription.FromString("Sans 18"));
			eventBoxMessage.Add(notify);

			MessageLabel = new Label();
			MessageLabel.ModifyFont(Pango.FontDescription.FromString("Sans 12"));

			// The timer stays registered as long as the callback returns true, so it runs until
			// the -1 value is set.
			GLib.Timeout.Add(700, new GLib.TimeoutHandler(messageLabelColorChange));

			answerButton = new XDctrButtonWT(ButtonType.Success) { Text = Language.Translate(20224) };
			answerButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(AnswerButton_Clicked);
			answerButton.HeightRequest = ViewUtils.scaleHeight(45);
			answerButton.WidthRequest = ViewUtils.scale(150);

			cancelButton = new XDctrButtonWT(ButtonType.Secondary) { Text = Language.Translate(23) };
			cancelButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(CancelButton_Clicked);
			cancelButton.HeightRequest = ViewUtils.scaleHeight(45);

			this.mainHBox.PackStart(this.eventBoxMessage, false, false, 10);
			this.mainHBox.PackStart(new Label(), true, true, 0);
			this.mainHBox.PackStart(MessageLabel, false, false, 3);
			this.mainHBox.PackStart(cancelButton, false, false, 3);
			this.mainHBox.PackStart(answerButton, false, false, 3);

			this.mainVBox.PackStart(this.mainHBox, true, true, 3);
			// Setting -1 on destroy stops the timer and any color change already queued.
			this.Destroyed += UscDeliveryIncomingCall_Destroyed;
			this.Add(mainVBox);
		}

		void UscDeliveryIncomingCall_Destroyed(object sender, EventArgs e)
		{
			_messageLabelBgColor = -1;
		}

		private bool messageLabelColorChange()
		{
			if (_messageLabelBgColor == -1)
				return false;

			// The check is repeated inside the queued action because the widget may be destroyed
			// after the post but before it runs.
			Application.Invoke((a, b) =>
			{
				if (_messageLabelBgColor == -1)
					return;

				if (_messageLabelBgColor == 0)
				{
					eventBoxMessage.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinMessage.SuccessColor);
					_messageLabelBgColor++;
				}
				else
				{
					eventBoxMessage.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.ImageBackgroundColorMouseOut);
					_messageLabelBgColor = 0;
				}

			});

			return true;
		}
		private void CancelButton_Clicked(XDctrButtonWT button)
		{
			// Cancel only hides the bar without destroying it, so the blink timer keeps running
			// while it is hidden.
			this.MessageLabel.Text = "";
			this.IcBoxEvent = null;
			this.Visible = false;
		}

		void AnswerButton_Clicked(XDctrButtonWT button)
		{
			// After Cancel this passes null.
			_deliveryUI.AnswerCallButtonClicked(IcBoxEvent);
		}

		public Label MessageLabel
		{
			get { return messageLabel; }
			set { messageLabel = value; }
		}

		public IcBoxEvent IcBoxEvent
		{
			get { return _icBoxEvent; }
			internal set { _icBoxEvent = value; }
		}
	}
}
