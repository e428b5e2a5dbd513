/*
 * Runs menu synchronisation from a small form: upload of the local database, upload of images, and
 * download of a menu into the local database. Each button handler disables all three buttons,
 * creates an AirMenuAPI from the stored config if none was passed in, and does the network work on
 * a new thread. Progress and results go back to the GTK thread through Gtk.Application.Invoke,
 * which re-enables the buttons and shows the outcome. Export progress arrives through the API's
 * OnExportUpdate event and goes via UpdateExport to SetStatus, which keeps the progress bar's
 * maximum in step with the API's item count.
 */
using System;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace XRest
{
	public class AirMenuSyncUI : CommonFormUI
	{
		#region objects
		private XDctrButtonWT _btUpLoad;
		private XDctrButtonWT _btDownLoad;
		private XDctrButtonWT _btUploadImage;
		private XDProgressBar _progressBar;
		private AirMenuAPI _airMenuAPI;
		private RalnoRa.Entities.AirMenu.AirMenuConfig _config;
        /// <summary>
        /// Progress bar maximum for the current export. It starts as the number of items to export
        /// plus one and is replaced by ExportItemCount when that differs.
        /// </summary>
        private int maxItems;
        #endregion

        public AirMenuSyncUI(Gtk.Window parent, RalnoRa.Entities.AirMenu.AirMenuAPI airmenuAPI, RalnoRa.Entities.AirMenu.AirMenuConfig config, int param = 0)
			: base(parent, 400, 350, Language.Translate(13055), Language.Translate(13055))
		{
			_airMenuAPI = airmenuAPI;
			_config = config;
			Initialize(FormType.ExitOnlyForm);
			MyBuild(param);
		}

		private void MyBuild(int param)
		{
			#region Add Stuff

			Gtk.VBox VBoxSyncTools = new Gtk.VBox();

			_btUpLoad = new XDctrButtonWT();
			_btUpLoad.Image = ResourceManagerUtil.GetPixbuf("32x32.arrow_up.png");
			_btUpLoad.HeightRequest = ViewUtils.scaleHeight(40);
			_btUpLoad.Text = "  UpLoad  ";
			_btUpLoad.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtUpLoad_Clicked);

			_btDownLoad = new XDctrButtonWT();
			_btDownLoad.Image = ResourceManagerUtil.GetPixbuf("32x32.arrow_down.png");
			_btDownLoad.HeightRequest = ViewUtils.scaleHeight(40);
			_btDownLoad.Text = "DownLoad";
			_btDownLoad.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtDownLoad_Clicked);

			_btUploadImage = new XDctrButtonWT();
			_btUploadImage.Image = ResourceManagerUtil.GetPixbuf("32x32.arrow_up.png");
			_btUploadImage.HeightRequest = ViewUtils.scaleHeight(40);
			_btUploadImage.Text = "Upload Images";
			_btUploadImage.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtUploadImage_Clicked);

			// param selects the transfer buttons: 0 shows both, 1 only upload, 2 only download,
			// and any other value neither. The image upload button is added in every case.
			if (param == 0 || param == 1)
				VBoxSyncTools.PackStart(_btUpLoad, false, true, 5);
			if (param == 0 || param == 2)
				VBoxSyncTools.PackStart(_btDownLoad, false, true, 5);

			VBoxSyncTools.PackEnd(_btUploadImage, false, true, 5);


			Content.PackStart(VBoxSyncTools, true, true, 5);
			#endregion
			base.ShowAll();
		}

		#region events
		private void BtUploadImage_Clicked(XDctrButtonWT button)
		{
			// All three buttons stay disabled until the worker thread's callback, so this form
			// runs only one transfer at a time.
			_btUpLoad.Sensitive = false;
			_btDownLoad.Sensitive = false;
			_btUploadImage.Sensitive = false;
			// The API object is built lazily from the config's login data when the caller passed
			// none, and then kept for later clicks.
			if (_airMenuAPI == null)
			{
				_airMenuAPI = new AirMenuAPI(_config.LoginData.username, _config.LoginData.password);
				_airMenuAPI.EnterpriseId = _config.EnterpriseId;
			}
			_progressBar = new XDProgressBar(_airMenuAPI.LoadItemsToExport() + 1, this);
			_progressBar.ShowAll();
			_airMenuAPI.OnExportUpdate += UpdateExport;
			new Thread(new ParameterizedThreadStart((o) =>
			{

				// Stays false if UploadImage throws, so an exception ends in the exclamation
				// message instead of escaping the worker thread.
				bool exportationResult = false;
				try
				{
					exportationResult = _airMenuAPI.UploadImage();
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}

				// Widgets are touched only from the GTK main loop, which is why the worker thread
				// uses Invoke here.
				Gtk.Application.Invoke(delegate
				{
					if (_progressBar != null)
						_progressBar.Destroy();

					_btUpLoad.Sensitive = true;
					_btDownLoad.Sensitive = true;
					_btUploadImage.Sensitive = true;
					if (exportationResult)
						MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(13069));
					else
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13070));
				});
			})).Start();

		}

		void BtDownLoad_Clicked(XDctrButtonWT button)
		{
			try
			{
				_btUpLoad.Sensitive = false;
				_btDownLoad.Sensitive = false;
				_btUploadImage.Sensitive = false;
				if (_airMenuAPI == null)
				{
					_airMenuAPI = new AirMenuAPI(_config.LoginData.username, _config.LoginData.password);
					_airMenuAPI.EnterpriseId = _config.EnterpriseId;
				}
				// This call and the division chooser run on the UI thread. Their exceptions land
				// in the outer catch, which re-enables the buttons.
				List<KeyValuePair<String, String>> divisions = _airMenuAPI.GetEnterpriseDivisionIds(_airMenuAPI.SessionId, _airMenuAPI.EnterpriseId);
				if (divisions != null && divisions.Count > 1)//Choose Branch
				{
					QuickListSearchUI<KeyValuePair<String, String>> choiceDivision = new QuickListSearchUI<KeyValuePair<String, String>>(this, divisions, QuickSearchTypes.AmEnterprises, 800, 600);
					KeyValuePair<String, String> currentDivision = choiceDivision.GetSelectedItem();
					// If the chosen pair has a null key, as a default pair does, the first
					// division is used instead.
					string divisionId = currentDivision.Key ?? divisions[0].Key;
					// Three steps, one Increment each: download started, saving, complete.
					_progressBar = new XDProgressBar(3, this);
					_progressBar.ShowAll();
					_progressBar.Increment(1, "Download Menu");
					new Thread(new ParameterizedThreadStart((o) =>
					{
						try
						{
						JObject menu = _airMenuAPI.DownloadMenu(_airMenuAPI.SessionId, _airMenuAPI.EnterpriseId, divisionId);
						Gtk.Application.Invoke(delegate
						{
							_progressBar.Increment(1, "Saving Menu");
						});
						// The menu is saved through a clone of the current database provider,
						// created on the worker thread.
						var newDbProvider = RalnoRa.Data.Db.CurrentDatabase.Clone();
						// Each entry of the menu array is re-parsed into its own JObject and
						// handed to RecursiveSaveMenu.
						foreach (var item in menu["menu"])
						{
							_airMenuAPI.RecursiveSaveMenu(newDbProvider, JObject.Parse(item.ToString()));
						}
						Gtk.Application.Invoke(delegate
						{
							_progressBar.Increment(1, "Complete");
							_btUpLoad.Sensitive = true;
							_btDownLoad.Sensitive = true;
							_btUploadImage.Sensitive = true;
						});
						}
						catch (Exception ex)
						{
							// A failed download or save is reported on the UI thread: log the
							// error, close the bar, re-enable the buttons and show a generic
							// error.
							Gtk.Application.Invoke(delegate
							{
								Log.Write(ex);
								_progressBar?.Destroy();

								_btUpLoad.Sensitive = true;
								_btDownLoad.Sensitive = true;
								_btUploadImage.Sensitive = true;
								MessageDG.ShowError(this, "AIRMENU", Language.Translate(14382));
							});
						}
					})).Start();
				}
				else if (divisions != null)
				{
					// Same steps as above, but the only listed division is used without a chooser.
					_progressBar = new XDProgressBar(3, this);
					_progressBar.ShowAll();
					_progressBar.Increment(1, "Download Menu");
					new Thread(new ParameterizedThreadStart((o) =>
					{
						try
						{
							JObject menu = _airMenuAPI.DownloadMenu(_airMenuAPI.SessionId, _airMenuAPI.EnterpriseId, divisions[0].Key);
							Gtk.Application.Invoke(delegate
							{
								_progressBar.Increment(1, "Saving Menu");
							});
							DbUniversal newDbProvider = RalnoRa.Data.Db.CurrentDatabase.Clone();
							foreach (var item in menu["menu"])
							{
								_airMenuAPI.RecursiveSaveMenu(newDbProvider, JObject.Parse(item.ToString()));
							}
							Gtk.Application.Invoke(delegate
							{
								_progressBar.Increment(1, "Complete");
								_btUpLoad.Sensitive = true;
								_btDownLoad.Sensitive = true;
								_btUploadImage.Sensitive = true;
							});
						}
						catch (Exception ex)
						{

							Gtk.Application.Invoke(delegate
							{
								Log.Write(ex);
								_progressBar?.Destroy();

								_btUpLoad.Sensitive = true;
								_btDownLoad.Sensitive = true;
								_btUploadImage.Sensitive = true;
								MessageDG.ShowError(this, "AIRMENU", Language.Translate(14382));
							});
						}
					})).Start();
				}
				else
				{
					// A null division list leaves nothing to download, so the buttons are released
					// and an error is shown.
					_btUpLoad.Sensitive = true;
					_btDownLoad.Sensitive = true;
					_btUploadImage.Sensitive = true;
					MessageDG.ShowError(this, "AIRMENU", Language.Translate(14382));
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				_btUpLoad.Sensitive = true;
				_btDownLoad.Sensitive = true;
				_btUploadImage.Sensitive = true;
				MessageDG.ShowError(this, "AIRMENU", ex.Message);
			}
		}

		void BtUpLoad_Clicked(XDctrButtonWT button)
		{
			StartDatabaseExport();
		}

		#endregion

		#region export
		private void StartDatabaseExport()
		{
			_btUpLoad.Sensitive = false;
			_btDownLoad.Sensitive = false;
			_btUploadImage.Sensitive = false;
			if (_airMenuAPI == null)
			{
				_airMenuAPI = new AirMenuAPI(_config.LoginData.username, _config.LoginData.password);
				_airMenuAPI.EnterpriseId = _config.EnterpriseId;
			}

			_airMenuAPI.OnExportUpdate += UpdateExport;
			// One more than the items to export, matching the bar size used by the image upload.
			maxItems = _airMenuAPI.LoadItemsToExport() + 1;
			_progressBar = new XDProgressBar(maxItems, this);
			// AutoClose is off, so the bar stays until the completion callback destroys it.
			_progressBar.AutoClose = false;
			_progressBar.ShowAll();
			new Thread(new ParameterizedThreadStart((o) =>
			{

				bool exportationResult = false;
				try
				{
					exportationResult = _airMenuAPI.StartExport(_config);
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}

				Gtk.Application.Invoke(delegate
				{
					if (_progressBar != null)
						_progressBar.Destroy();

					_btUpLoad.Sensitive = true;
					_btDownLoad.Sensitive = true;
					_btUploadImage.Sensitive = true;
					if (exportationResult)
						MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(13069));
					else
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13070));
				});
			})).Start();
		}

		void UpdateExport(object sender, ProgressEventArgs e)
		{
			// SetStatus wraps its work in Invoke, so this handler can be called from the worker
			// thread.
			SetStatus(e.Status);
		}

		private void SetStatus(int status)
		{
			Gtk.Application.Invoke(delegate
			{
				// Progress is ignored while the API reports no items. Example: ExportItemCount 45
				// against maxItems 40 resizes the bar to 45. Status 12 then shows the formatted
				// text with 12 and 45, and status 45 or more shows the finished text.
				if (_airMenuAPI.ExportItemCount != 0)
				{
					if (_airMenuAPI.ExportItemCount != maxItems)
					{
                        this.maxItems = _airMenuAPI.ExportItemCount;
						_progressBar.SetMax(maxItems);
					}
					if (status >= _airMenuAPI.ExportItemCount)
						_progressBar.Increment(1, Language.Translate(14108));
					else
						_progressBar.Increment(1, string.Format(Language.Translate(14109), status, _airMenuAPI.ExportItemCount));
				}
			});
		}
		#endregion
	}
}
