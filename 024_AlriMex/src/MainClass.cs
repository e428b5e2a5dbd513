using System;
using System.IO;
using AlriMex.Controller;
using AlriMex.View;
using Gtk;
using RalnoRa.Utils;
using UIUtils = DiscoCardVerification.UIUtils;

namespace AlriMex
{
	/// <summary>
	/// The start of the entrance terminal, from its folder two levels below cfg: the POS's
	/// settings (xd.ini) and language, the splash, the licence, the POS's database and its lists
	/// (customers, employees, series), the terminal's own settings (config.xml) and database, then
	/// the main window, which asks for the login.
	/// </summary>
	public static class MainClass
	{
		public static void Main(string[] args)
		{
			Application.Init();
			Constant.PathConfig = Constants.PathConfig;
			Constant.PathLicense = Constants.LicencePath;

			if (!File.Exists(Constants.IniPath))
			{
				UIUtils.ShowMessageDialog(null, "XD.INI não encontrado.");
				return;
			}
			IniFile.Load();
			string lang = string.IsNullOrWhiteSpace(IniFile.Lang) ? "PT" : IniFile.Lang;
			Functions.Lang = new Languages(lang);
			Localization.Language = Functions.Lang;

			var startup = new StartupView();
			startup.ShowAll();
			while (Application.EventsPending())
				Application.RunIteration();

			if (!IsLicensed())
			{
				startup.Close();
				return;
			}

			// The main window ends the program itself (closing it, or its exit button).
			Start();
			startup.Close();
			Application.Run();
		}

		/// <summary>
		/// What follows the licence check: the POS's database of xd.ini (resources, fingerprint
		/// reader) and its lists, the terminal's database of config.xml (cards, series, ban list),
		/// the terminal's skin for the shared Gtk# widgets, and the main window (shown; it asks
		/// for the login).
		/// </summary>
		public static Gtk.Window Start()
		{
			MainController controller = MainController.Singleton;
			controller.InitializeBio();
			try
			{
				GlobalVars.LoadInitialConfigurations();
			}
			catch (Exception e)
			{
				Functions.Log(e);
			}
			controller.InitializeDatabase();
			XRest.SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE;
			return controller.View;
		}

		/// <summary>
		/// The licence file must be there and valid; otherwise the reason is shown and the
		/// terminal does not start.
		/// </summary>
		private static bool IsLicensed()
		{
			try
			{
				if (!File.Exists(Constants.LicencePath))
				{
					UIUtils.ShowMessageDialog(null, Functions.Lang.Translate((int)LangNumbers.NOT_LICENSED));
					return false;
				}
				SolroMex.Load(Constants.LicencePath);
				if (!SolroMex.ValidLicense)
				{
					UIUtils.ShowMessageDialog(null, Functions.Lang.Translate((int)LangNumbers.INVALID_LICENSE));
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				Functions.Log(e);
				UIUtils.ShowMessageDialog(null, Functions.Lang.Translate((int)LangNumbers.INVALID_LICENSE));
				return false;
			}
		}
	}
}
