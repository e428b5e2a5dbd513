/*
 * Shows an undecorated window with a single progress bar that backup code advances by byte counts.
 * Both setters queue their change onto the GTK main loop, so they can be called from a worker
 * thread.
 */
using Gtk;
using RalnoRa.Utils;


namespace XRest
{
	public class BackupProgressDG : Window
	{
		private Window parentWindow;
		private ProgressBar SaveProgres;
		private Fixed _MainFixed;

		public void setCurrentBytes(long bytes)
		{
			Application.Invoke(delegate {
				// The bar shows Value over Upper, so 250 of 1000 bytes fills a quarter; set the
				// total first, since the adjustment clamps values above its upper bound.
				SaveProgres.Adjustment.Value = (double)bytes;
			});
		}

		public void setTotalBytes(long bytes)
		{
			Application.Invoke(delegate {
				SaveProgres.Adjustment.Upper = (double)bytes;
			});
		}

		public BackupProgressDG(string title) : base(title)
		{
			Decorated = false;
			SetDefaultSize(ViewUtils.scale(300), ViewUtils.scaleHeight(200));
			DeleteEvent += MainWindow_Delete;
			WindowPosition = WindowPosition.CenterAlways;

			_MainFixed = new Fixed();
			_MainFixed.WidthRequest = ViewUtils.scale(400);
			_MainFixed.HeightRequest = ViewUtils.scaleHeight(180);
			SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, ViewUtils.scale(400), ViewUtils.scaleHeight(200));

			Add(_MainFixed);	
			
			SaveProgres = new ProgressBar();
			SaveProgres.WidthRequest = ViewUtils.scale(380);
			SaveProgres.HeightRequest = ViewUtils.scaleHeight(30);
			_MainFixed.Put(SaveProgres, ViewUtils.scale(10), ViewUtils.scaleHeight(90));
	   }

		void MainWindow_Delete (object sender, DeleteEventArgs args)
		{
			Destroy();
			args.RetVal = true;
		}
	}
}
