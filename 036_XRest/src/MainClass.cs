using System;
using System.IO;
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
	/// <summary>
	/// xd.exe, started from its bin folder (the settings, images and layouts are two folders up):
	/// settings, language, licence file, then the splash and MainWindow's start sequence.
	/// </summary>
	class MainClass
	{
		public static void Main(string[] args)
		{
			// The launcher and MainWindow's restarts pass the ini and licence files of cfg/ that
			// differ from xd.ini and xd.lic.
			foreach (string arg in args)
			{
				if (arg.StartsWith("/IniFile=", StringComparison.InvariantCultureIgnoreCase))
					Constant.IniFile = arg.Substring("/IniFile=".Length);
				else if (arg.StartsWith("/LicFile=", StringComparison.InvariantCultureIgnoreCase))
					Constant.LicFile = arg.Substring("/LicFile=".Length);
			}

			Application.Init();
			LanguageSetup.LoadPackage();
			// The skin is read before any window: SkinUtilsUI takes it when first used.
			SkinBO.GetInstance().LoadSkin();

			// A first run writes cfg/xd.ini with its defaults, then asks the language and the database.
			bool firstRun = !IniFile.Exists();
			bool licenseFileExists = File.Exists(Constant.PathLicense + Constant.LicFile);
			IniFile.Load();
			// The POS's resolution, xd.ini's SCALEWIDTH and SCALEHEIGHT (the screen's with AUTOSCALE, as the ini
			// settings screen fills them): MainWindow goes full screen on a screen of that size, dialogs fit in it.
			Constant.resolutionWidth = IniFile.AutoScale ? Gdk.Screen.Default.Width : IniFile.ScaleWidth;
			Constant.resolutionHeight = IniFile.AutoScale ? Gdk.Screen.Default.Height : IniFile.ScaleHeight;
			// Without a language package the language dialog has nothing to show.
			if (firstRun && LanguageSetup.CurrentPackage != null)
				new InitializeLanguageUI(IniFile.Lang).Run();
			Localization.Language = new Languages(IniFile.Lang);
			if (firstRun)
				new InitializeDatabaseConfiguration(licenseFileExists).Run();

			// Without a licence file the licence stays invalid: MainWindow then stops at the licence screen.
			if (licenseFileExists)
			{
				try
				{
					SolroMex.Load(Constant.PathLicense + Constant.LicFile);
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
			}

			SplashDG splash = new SplashDG();
			splash.ShowAll();
			while (Application.EventsPending())
				Application.RunIteration();

			new MainWindow(splash).Start();
			Application.Run();
		}
	}
}
