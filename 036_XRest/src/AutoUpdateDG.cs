/*
 * Runs the update dialog: a borderless modal window showing license details, a status text, a
 * progress bar and two buttons. The constructor builds the widgets, creates the view model with
 * this window as its view, and subscribes to the view model's property changes and to the static
 * UpdateUtils progress events. Each handler queues its widget change onto the GTK main loop. The
 * first button's handler moves the update along according to the view model's Status: it asks for
 * the next step, closes the dialog, or on success swaps the executables on Windows, relaunches the
 * program and shuts down.
 */
using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;
using RalnoRa;
using RalnoRa.ViewModel;


namespace XRest
{
	public class AutoUpdateDG : Window, ISimpleView
	{
		Fixed fx_main;
		XDctrButtonWT bt_open;
		Label lb_licNum;
		Label lb_licEmi;
		Label lb_licProt;
		Label lb_revName;
		Label lb_desc;
		ProgressBar progress;
		XDctrButtonWT ev_exit;

		/// <summary>
		/// Created only after every widget exists; it receives this window as its ISimpleView and
		/// can close it through Close.
		/// </summary>
		AutoUpdateViewModel ViewModel;

		public AutoUpdateDG (Gtk.Window parent, AutoUpdateViewModel.UpdateMode startMode = AutoUpdateViewModel.UpdateMode.NormalStart, string localFile = null)
			: base (Gtk.WindowType.Toplevel)
		{
			// Decorated false, Modal and TransientFor make a frameless dialog that blocks its
			// parent and stays above it.
			Decorated = false;
			Modal = true;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Dialog;

			SetDefaultSize (ViewUtils.scale (400), ViewUtils.scaleHeight (270));

			// Closing from the window manager goes through AU_Delete, which destroys the window
			// itself.
			DeleteEvent += AU_Delete;

			WindowPosition = Gtk.WindowPosition.CenterAlways;

			fx_main = new Fixed ();
			fx_main.WidthRequest = ViewUtils.scale (400);
			fx_main.HeightRequest = ViewUtils.scaleHeight (270);
			Add (fx_main);

			#region Background Color
			// The background is painted over the same scaled 400 by 270 area the Fixed container
			// requests.
			SkinUtilsUI.Background.SetFixedBackgroundColor (fx_main, ViewUtils.scale (400), ViewUtils.scaleHeight (270));
			#endregion

			lb_licEmi = new Label (Language.Translate (14097) + ": " + SolroMex.CreationDate.ToString ("dd-MM-yyyy"));
			lb_licEmi.WidthRequest = ViewUtils.scale (360);
			lb_licEmi.HeightRequest = ViewUtils.scaleHeight (30);
			lb_licEmi.Justify = Justification.Left;
			lb_licEmi.Xalign = 0;
			lb_licEmi.ModifyFg (StateType.Normal, new Gdk.Color (0, 0, 0));
			lb_licEmi.ModifyFont (Pango.FontDescription.FromString ("Arial " + ViewUtils.scaleHeight (10)));
			SkinUtilsUI.Font.SetLabelFontColor (lb_licEmi);
			fx_main.Put (lb_licEmi, ViewUtils.scale (20), ViewUtils.scaleHeight (20));

			lb_licNum = new Label (SolroMex.Number);
			lb_licNum.WidthRequest = ViewUtils.scale (100);
			lb_licNum.HeightRequest = ViewUtils.scaleHeight (30);
			lb_licNum.Justify = Justification.Left;
			// Xalign 1 right-aligns the number inside its 100-wide label placed at x 280, so its
			// right edge lands at 380, matching the 20 + 360 right edge of the left-aligned
			// labels.
			lb_licNum.Xalign = 1;
			lb_licNum.ModifyFg (StateType.Normal, new Gdk.Color (0, 0, 0));
			lb_licNum.ModifyFont (Pango.FontDescription.FromString ("Arial " + ViewUtils.scaleHeight (10)));
			SkinUtilsUI.Font.SetLabelFontColor (lb_licNum);
			fx_main.Put (lb_licNum, ViewUtils.scale (280), ViewUtils.scaleHeight (20));

			lb_licProt = new Label (Language.Translate (14098) + ": " + SolroMex.XDActiveProtectionDate.ToString ("dd-MM-yyyy"));
			lb_licProt.WidthRequest = ViewUtils.scale (360);
			lb_licProt.HeightRequest = ViewUtils.scaleHeight (30);
			lb_licProt.Justify = Justification.Left;
			lb_licProt.Xalign = 0;
			lb_licProt.ModifyFg (StateType.Normal, new Gdk.Color (0, 0, 0));
			lb_licProt.ModifyFont (Pango.FontDescription.FromString ("Arial " + ViewUtils.scaleHeight (10)));
			SkinUtilsUI.Font.SetLabelFontColor (lb_licProt);
			fx_main.Put (lb_licProt, ViewUtils.scale (20), ViewUtils.scaleHeight (40));

			// When SubPartnerKeyId is null or empty, PartnerName is shown; otherwise
			// SubPartnerName.
			lb_revName = new Label (Language.Translate (14099) + ": " +
				(String.IsNullOrEmpty (SolroMex.SubPartnerKeyId) ? SolroMex.PartnerName : SolroMex.SubPartnerName));
			lb_revName.WidthRequest = ViewUtils.scale (360);
			lb_revName.HeightRequest = ViewUtils.scaleHeight (30);
			lb_revName.Justify = Justification.Left;
			lb_revName.Xalign = 0;
			lb_revName.ModifyFg (StateType.Normal, new Gdk.Color (0, 0, 0));
			lb_revName.ModifyFont (Pango.FontDescription.FromString ("Arial " + ViewUtils.scaleHeight (10)));
			SkinUtilsUI.Font.SetLabelFontColor (lb_revName);
			fx_main.Put (lb_revName, ViewUtils.scale (20), ViewUtils.scaleHeight (60));

			lb_desc = new Label (Language.Translate (12200));
			lb_desc.LineWrap = true;
			lb_desc.WidthRequest = ViewUtils.scale (360);
			lb_desc.HeightRequest = ViewUtils.scaleHeight (60);
			lb_desc.Justify = Justification.Left;
			lb_desc.Xalign = 0;
			lb_desc.ModifyFg (StateType.Normal, new Gdk.Color (0, 0, 0));
			lb_desc.ModifyFont (Pango.FontDescription.FromString ("Arial " + ViewUtils.scaleHeight (10)));
			SkinUtilsUI.Font.SetLabelFontColor (lb_desc);
			fx_main.Put (lb_desc, ViewUtils.scale (20), ViewUtils.scaleHeight (100));

			progress = new ProgressBar ();
			progress.WidthRequest = ViewUtils.scale (360);
			progress.HeightRequest = ViewUtils.scaleHeight (30);
			fx_main.Put (progress, ViewUtils.scale (20), ViewUtils.scaleHeight (155));

			bt_open = new XDctrButtonWT();
			bt_open.WidthRequest = ViewUtils.scale (100);
			bt_open.HeightRequest = ViewUtils.scaleHeight (55);
			bt_open.CanFocus = true;
			bt_open.Text = Language.Translate (12201);
			bt_open.Clicked += HandleBtOpen;
			fx_main.Put (bt_open, ViewUtils.scale (80), ViewUtils.scaleHeight (195));

			ev_exit = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Close);
			ev_exit.WidthRequest = ViewUtils.scale (100);
			ev_exit.HeightRequest = ViewUtils.scaleHeight (55);
			ev_exit.CanFocus = true;
			ev_exit.Clicked += HandleEvExit;
			fx_main.Put (ev_exit, ViewUtils.scale (240), ViewUtils.scaleHeight (195));

			this.ViewModel = new AutoUpdateViewModel (this);

			ShowAll ();
			// Handlers are attached after ShowAll, so the widgets they touch are realized before
			// the first event can land.
			ViewModel.PropertyChanged += PropertyChanged_Delegate;
			RalnoRa.Utils.UpdateUtils.SetProgressCounter += UpdateUtils_SetProgressCounter;
			RalnoRa.Utils.UpdateUtils.IncrementedProgress += UpdateUtils_IncrementedProgress;

			// Inicia de forma automática a busca da atualização caso necessita
			// Elimina a necessidades o utilizador tem de carregar no Enviar para iniciar a atualização
			switch (startMode)
			{
				// Simulates a press of the first button, so HandleBtOpen runs against the view
				// model's initial Status without the user acting.
				case AutoUpdateViewModel.UpdateMode.NormalStart:
					bt_open.Click ();
					break;
				// localFile defaults to null and is passed to the view model as given; any other
				// start mode starts nothing.
				case AutoUpdateViewModel.UpdateMode.LocalFileStart:
					ViewModel.StartAutoPen (localFile);
					break;
			}
		}

		#region Change Propertys Method
		private void PropertyChanged_Delegate (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The view model may raise events off the GTK thread; Invoke defers the widget change
			// to the main loop. Status, CurrentProgress and MaxProgress are ignored here, since
			// the progress bar follows the UpdateUtils events instead.
			Gtk.Application.Invoke ((s, args) =>
			{
				switch (e.PropertyName)
				{
					case "Status":
						break;
					case "ButtonVisible":
						// ButtonVisible only toggles Sensitive, so the button stays on screen but
						// greyed out.
						bt_open.Sensitive = this.ViewModel.ButtonVisible;
						break;
					case "ButtonOperation":
						bt_open.Text = this.ViewModel.ButtonOperation;
						break;
					case "Operation":
						lb_desc.Text = this.ViewModel.Operation;
						break;
					case "CurrentProgress":
						break;
					case "MaxProgress":
						break;
					case "ProgressVisible":
						progress.Sensitive = this.ViewModel.ProgressVisible;
						break;
				}
			});
		}

		public void UpdateUtils_IncrementedProgress (object sender, UpdateUtils.IncrementedProgressArgs e)
		{
			Gtk.Application.Invoke ((a, b) =>
			{
				// The check runs inside the queued action, guarding against a missing bar or
				// adjustment when it finally executes.
				if (progress != null && progress.Adjustment != null)
				{
					// Sets the absolute value, not an increment: with Upper 200 and Progress 50
					// the bar shows a quarter, assuming the default lower bound of zero.
					progress.Adjustment.Value = e.Progress;
				}
			});
		}

		public void UpdateUtils_SetProgressCounter (object sender, UpdateUtils.SetProgressCounterArgs e)
		{
			Gtk.Application.Invoke ((a, b) =>
			{
				if (progress != null && progress.Adjustment != null)
				{
					// Upper becomes the total step count reported for the coming work.
					progress.Adjustment.Upper = e.Count;
				}
			});
		}
		#endregion

		#region Events Method
		// Aplica as modificações realizadas
		private void HandleBtOpen (object sender)
		{
			// Success means the downloaded update is ready to apply.
			if (this.ViewModel.Status == AutoUpdateViewModel.UpdateStatus.Success)
			{
				if (Platform.IsWindows)
				{
					try
					{
						// The swap happens only when an .upd file exists. An older backup is
						// deleted first because File.Move fails when its destination exists; the
						// running executable then becomes .bak, and the .upd file takes its name.
						if (System.IO.File.Exists ("xdwrapper.exe.upd"))
						{
							if (System.IO.File.Exists ("xdwrapper.exe"))
								System.IO.File.Delete ("xdwrapper.exe");

							if (System.IO.File.Exists ("xdwin.exe.bak"))
								System.IO.File.Delete ("xdwin.exe.bak");
							System.IO.File.Move ("xdwin.exe", "xdwin.exe.bak");
							System.IO.File.Move ("xdwrapper.exe.upd", "xdwin.exe");
						}
					}
					catch (Exception ex)
					{
						// Only the message is appended, with no newline. The relaunch below is
						// still attempted.
						System.IO.File.AppendAllText ("update.log", ex.Message);
					}

					try
					{
						System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo ();
						proc.FileName = "xdwin.exe";
						proc.Arguments = "/AfterUpdate";
						// Default file names are omitted; only non-default ini or lic paths are
						// passed, each quoted.
						if (Constant.IniFile != "xd.ini")
							proc.Arguments += " /IniFile=" + QuoteArgument (Constant.IniFile);
						if (Constant.LicFile != "xd.lic")
							proc.Arguments += " /LicFile=" + QuoteArgument (Constant.LicFile);

						// A launch failure is swallowed, so shutdown still follows.
						System.Diagnostics.Process.Start (proc);
					}
					catch
					{
					}
				}

				// Reached on every platform after Success; outside Windows nothing is swapped or
				// relaunched.
				Shutdown.Now (false);
				return;
			}

			// Error, UpToDate and NoConnection are end states, so the button just closes the
			// dialog.
			if (this.ViewModel.Status == AutoUpdateViewModel.UpdateStatus.Error ||
				this.ViewModel.Status == AutoUpdateViewModel.UpdateStatus.UpToDate ||
				this.ViewModel.Status == AutoUpdateViewModel.UpdateStatus.NoConnection)
			{
				HandleEvExit (null);
			}
			else
			{
				// Every other status, PreDownload included, asks the view model to run its next
				// step.
				if (this.ViewModel.Status == AutoUpdateViewModel.UpdateStatus.PreDownload)
					this.ViewModel.DoOperation ();
				else
				{
					this.ViewModel.DoOperation ();
				}
			}
		}

		private static string QuoteArgument (string value)
		{
			// Embedded double quotes are stripped and the result is wrapped in quotes, so a"b.ini
			// becomes "ab.ini" and null becomes "".
			return "\"" + (value ?? String.Empty).Replace ("\"", String.Empty) + "\"";
		}

		// Pressiona o botão do fechar
		private void HandleEvExit (object sender)
		{
			// Exit destroys and then disposes the window, unlike Close and AU_Delete, which only
			// destroy it.
			this.Destroy ();
			this.Dispose ();
		}
		#endregion

		#region Close Window Methods
		/// <summary>The view model closes the window when the update is over or given up.</summary>
		public void Close ()
		{
			this.Destroy ();
		}

		// Eventos disparados ao fechar a janela
		private void AU_Delete (object sender, DeleteEventArgs args)
		{
			this.Destroy ();
			// RetVal true tells GTK the delete event is handled, so its default handling is
			// skipped for the window already destroyed.
			args.RetVal = true;
		}
		#endregion
	}
}
