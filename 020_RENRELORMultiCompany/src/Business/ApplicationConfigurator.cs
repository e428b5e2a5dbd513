using System;
using System.IO;
using RalnoRa.Utils;

namespace RENRELOR.MultiCompany.Business;

public static class ApplicationConfigurator
{
    public static void LoadConfigurationFiles()
    {
        try
        {
            IniFile.Load();

            // The key path is resolved two directories above the executable folder.
            Constant.TorveVoPublicKey = Path.Combine(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, @"..//..//")), "cfg", "xd.pem");
        }
        catch (Exception ex)
        {
            // Failures are only logged, so callers continue with whatever configuration loaded
            // before the error.
            Log.Write(ex);
        }
    }
}
