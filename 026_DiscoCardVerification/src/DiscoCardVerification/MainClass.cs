/*
 * Starts the card-verification application. It initialises GTK, points the shared path settings at
 * the relative cfg folder and stops if the ini file is missing. It then sets up both language
 * objects, loads the ini file, shows the splash screen and checks the licence. After that it
 * applies screen scaling, picks a terminal number and loads the global lookup data. Finally it
 * replaces the splash screen with the controller's view and enters the GTK main loop.
 */
using Gtk;
using System;
using System.IO;
using RalnoRa.Utils;

namespace DiscoCardVerification
{
  class MainClass
  {
    public static void Main (string[] args)
    {
      Application.Init ();
      // These relative paths resolve against the process's current working directory, not against
      // the executable's folder.
      Constant.PathConfig = "../../cfg/";
      Constant.PathLicense = "../../cfg/xd.lic";

      if (!File.Exists("../../cfg/xd.ini"))
      {
        MessageDialog msg = new MessageDialog(null, DialogFlags.DestroyWithParent, Gtk.MessageType.Info, ButtonsType.Ok, "XD.INI não encontrado.");
        msg.Run();
        Application.Quit();
        // Application.Run has not been entered yet, so this exception, which leaves Main, is what
        // actually stops startup.
        throw new Exception("quit");
      }

      // A missing LANG entry, where LoadIni returns null, falls back to "EN".
      string lang = Functions.LoadIni("LANG") ?? "EN";
      Functions.Lang = new Languages(lang);
      // Must run before SplashDG is built, because the splash status label is translated through
      // Localization.Language.
      RalnoRa.Utils.Localization.Language = new Languages(lang);
      IniFile.Load();

      SplashDG splashDG = new SplashDG();
      splashDG.ShowAll();
      // Processes the queued GTK events so the splash screen is drawn before the licence check and
      // data loading block this thread.
      splashDG.ProcessPendingEvents();

      if (!IsLicenseAvailableAndValid())
      {
        splashDG.Destroy();
        return;
      }

      // If an entry is missing or not numeric, TryParse leaves 0, and that 0 is passed to
      // scaleInit.
      int.TryParse(Functions.LoadIni("SCALEWIDTH"), out int tempWidth);
      int.TryParse(Functions.LoadIni("SCALEHEIGHT"), out int tempHeight);
      ScaleUtil.scaleInit(tempWidth, tempHeight);

      CardVerificator_Controller cc = CardVerificator_Controller.GetInstance();

      // A terminal number of 0 is replaced by 1, and this must happen before InitializeGlobalVars
      // looks up the terminal configuration by that number.
      IniFile.Terminal = IniFile.Terminal != 0 ? IniFile.Terminal : 1;
      InitializeGlobalVars();

      splashDG.Destroy();
      cc.RetrieveNewView().Show();
      cc.LoadInBoxConfig();
      Application.Run ();
    }

    /// <summary>
    /// Returns true only when the licence file exists, loads, is valid and is for ZennoVex; every
    /// failure shows a dialog first.
    /// </summary>
    private static bool IsLicenseAvailableAndValid()
    {
      try
      {
        if (!File.Exists("../../cfg/xd.lic"))
        {
          UIUtils.ShowMessageDialog(null, Functions.Lang.Translate((int)LangNumbers.NOT_LICENSED));
          return false;
        }

        SolroMex.Load("../../cfg/xd.lic");

        if (!SolroMex.ValidLicense)
        {
          UIUtils.ShowMessageDialog(null, Functions.Lang.Translate((int)LangNumbers.LICENSE_NOT_NECESSARY_FOR_RALNORA));
          return false;
        }

        if (SolroMex.XDProduct != RalnoRa.License.XDProducts.ZennoVex)
        {
          UIUtils.ShowMessageDialog(null, Functions.Lang.Translate((int)LangNumbers.INVALID_LICENSE));
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        UIUtils.ShowMessageDialog(null, Functions.Lang.Translate((int)LangNumbers.LICENSE_NOT_NECESSARY_FOR_RALNORA));
        return false;
      }
    }

    /// <summary>
    /// Fetches the terminal configuration only if none is loaded, then loads the global lists. Any
    /// exception is logged and swallowed, so startup continues with whatever was loaded before the
    /// failure.
    /// </summary>
    private static void InitializeGlobalVars()
    {
      try
      {
        if (IniFile.TerminalConfiguration == null)
        {
          RalnoRa.Data.TerminalProvider provider = new RalnoRa.Data.TerminalProvider(RalnoRa.Data.Db.CurrentDatabase);
          IniFile.TerminalConfiguration = provider.Get(IniFile.Terminal);
        }

        GlobalVars.LoadTaxes();
        GlobalVars.LoadListItemsAndGroups();
        GlobalVars.LoadCurrency();
        GlobalVars.LoadListSeriesDiscounts();
      }
      catch (Exception e)
      {
        Log.Write(e);
      }
    }
  }
}
