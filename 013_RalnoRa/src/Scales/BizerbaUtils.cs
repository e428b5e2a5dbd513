/*
 * Helpers shared by the scale functions. One finds the stored settings for a scale through the
 * registered driver. The other makes sure the background service exists and runs, creating or
 * starting it with elevated rights when needed. Both report problems as errors on the returned
 * response instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales;

public static class BizerbaUtils
{
  public static FunctionResponse GetBizerbaSettings(Guid scaleGuid, out BizerbaScale settings)
  {
    var response = new FunctionResponse(true);
    // Stays null on every failure path, so callers must check the response before using it.
    settings = null;
    var driver = GenericScaleManager.GetDriver<Bizerba>();
    if (driver != null)
    {
      if (driver.ScalesSettings != null && driver.ScalesSettings.TryGetValue(scaleGuid, out BizerbaScale bizerba))
        settings = bizerba;
      else
      {
        response.AppendError(Language.Translate(45627));
        return response;
      }
    }
    else
    {
      response.AppendError(Language.Translate(45628));
      return response;
    }

    return response;
  }

  public static FunctionResponse VerifyService(string installationPath)
  {
    var response = new FunctionResponse(true);
    using ServiceController controller = new ServiceController("Retail_Connect");
    try
    {
      // The service is looked up by name first; reading Status on a service that doesn't exist
      // would throw InvalidOperationException.
      var exists = ServiceController.GetServices().Any(s => s.ServiceName == "Retail_Connect");
      if (!exists)
      {
        // The runas verb needs UseShellExecute set to true; if the elevation prompt is refused,
        // Process.Start throws and the general catch reports it.
        var p = Process.Start(new ProcessStartInfo
        {
          FileName = Path.Combine(installationPath, "ServiceCreate.cmd"),
          UseShellExecute = true,
          Verb = "runas",
          Arguments = ""
        });
        if (p == null)
        {
          response.AppendError(Language.Translate(46861, "Retail_Connect"));
          return response;
        }

        p.WaitForExit();
        // Waits up to one minute for the new service to run; a timeout throws and is reported by
        // the general catch.
        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
        return response;
      }

      var currentStatus = controller.Status;
      if (currentStatus == ServiceControllerStatus.Running)
        return response;

      // Other states, such as a pending start or stop, fall through and return success without
      // waiting.
      if (currentStatus == ServiceControllerStatus.Stopped || currentStatus == ServiceControllerStatus.Paused)
      {
        var p = Process.Start(new ProcessStartInfo
        {
          FileName = "net",
          Arguments = "start Retail_Connect",
          UseShellExecute = true,
          Verb = "runas"
        });

        if (p == null)
        {
          response.AppendError(Language.Translate(46862, "Retail_Connect"));
          return response;
        }

        p.WaitForExit();
        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
      }
    }
    catch (InvalidOperationException io)
    {
      response.AppendError(Language.Translate(44135) + " " + io.Message);
    }
    catch (Exception e)
    {
      response.AppendError(Language.Translate(46863) + " " + e.Message);
    }

    return response;
  }
}
