using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using RalnoRa.Utils.Printing;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Printing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Extension class for print, email and export process
    /// </summary>
  #region " CLASS PrintEmailExport "
  public static partial class PrintEmailExport
  {

    #region " PUBLIC METHODS "

    /// <summary>
    /// Get settings of document
    /// </summary>
    /// <param name="doc">Document</param>
    /// <param name="option">Print layout option</param>
    /// <param name="printingSettings">Default printing settings</param>
    /// <param name="filePath">Default file path to export the document</param>
    /// <param name="listEmailsToSend">List of emails to send the document</param>
    /// <param name="pdfPrefix">Prefix for pdf file</param>
    /// <param name="notify">Specify if exceptions notification should be displayed</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this Document doc, PrintLayoutOpt option, PrintingSetting printingSettings = null, string filePath = null, List<string> listEmailsToSend = null, string pdfPrefix = null, bool notify = true)
    {
      // Types without a case keep the empty path, so unless a FilePath is given, email or export
      // stops with the "default file path was not set" error.
      string defaultFilePath = string.Empty;
      switch ((EDocumentType)doc.TypeEntity.DocumentType)
      {
        case EDocumentType.SalesDocument:
        case EDocumentType.Purchase:
        case EDocumentType.Stock:
          defaultFilePath = "tmpInvoices";
          break;
        case EDocumentType.CheckingAccount:
          defaultFilePath = "tmpReceipts";
          break;
      }
      // Both name placeholders get the account name; [DOCUMENT_DESCRIPTION] gets the document type
      // description.
      PrintEmailExport.Settings settings = new PrintEmailExport.Settings(doc, defaultFilePath, doc.DocumentIdentifier, pdfPrefix, option, printingSettings, FunctionsMailling.Documents, listEmailsToSend, notify) { FilePath = filePath, KeepPdf = doc.TypeEntity.KeepPDF, Client = new PrintEmailExport.Settings.EmailClient(doc.Account.KeyId, doc.Account.Name, doc.Account.Name, doc.TypeEntity.Description) };
      // After print
      if (doc is ItemTransactionDocument)
      {
        // Only item transaction documents update their number of copies after printing.
        settings.AfterPrint += (a, b) =>
        {
          // If it is sales document and the document was printed, then update number of copies
          if (settings.Response.ResponseData.Printed)
          {
            new SalesDocumentProvider().UpdateNumberCopies((ItemTransactionDocument)doc);
          }
        };
      }
      // After email or export
      settings.AfterEmailOrExport += (a, b) =>
      {
        if (settings.Response.ResponseData.EmailSent)
        {
          // A failure while writing the CRM entry or the communication log is only logged; it does
          // not change the response.
          try
          {
            // The CRM entry is written only when the option is on and the three configured ids are
            // all non-zero.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.IncludeSentDocumentsInCrm
              && GlobalVars.GlobalXConfigBE.OtherConfigurations.PriorityId != 0
              && GlobalVars.GlobalXConfigBE.OtherConfigurations.StateId != 0
              && GlobalVars.GlobalXConfigBE.OtherConfigurations.TaskId != 0)
            {
              // userName is null when the current employee number is not in the employee list.
              var userName = Enumerable.FirstOrDefault(GlobalVars.GlobalListEmployee, x => x.Id == GlobalVars.GlobalEmployeeNumber)?.Name;
              new CrmProvider().Save(
                  new CRM_HistoryBE()
                  {
                    CustomerKeyId = settings.Client.KeyId,
                    CustomerName = settings.Client.CustomerName,
                    Date = DateTime.Now,
                    EndDate = DateTime.Now,
                    InChargeUserId = GlobalVars.GlobalEmployeeNumber,
                    InChargeUserName = userName,
                    Obs = Language.Translate(30396) + settings.Identifier,  // Output of document by email: 
                    PriorityId = GlobalVars.GlobalXConfigBE.OtherConfigurations.PriorityId,
                    StateId = GlobalVars.GlobalXConfigBE.OtherConfigurations.StateId,
                    Task_Id = GlobalVars.GlobalXConfigBE.OtherConfigurations.TaskId,
                    User = GlobalVars.GlobalEmployeeNumber,
                    UserName = userName,
                    Verified = true
                  }, true);
            }
            EDocumentType documentType = (EDocumentType)doc.TypeEntity.DocumentType;
            new EntityCommunicationLogProvider().Save(
                    new EntityCommunicationLog()
                    {
                      KeyId = settings.Client.KeyId,
                      SendDate = DateTime.Now,
                      Type = EntityCommunicationType.InternalCommunication,
                      Subject = settings.Subject,
                      SendedTo = String.Join("; ", settings.ListEmailsToSend) + "; " + String.Join("; ", settings.Recipients),
                      ComunicationDescriptor = documentType.ToString() + "Document_" + settings.Identifier,
                      Guid = doc.Guid
                    });
          }
          catch (Exception ex)
          {
            Log.Write(ex);
          }
        }
      };
      
      return settings;
    }

    /// <summary>
    /// Get settings of production order
    /// </summary>
    /// <param name="po">Production order</param>
    /// <param name="option">Print layout option</param>
    /// <param name="printingSettings">Default printing settings</param>
    /// <param name="filePath">Default file path to export the document</param>
    /// <param name="listEmailsToSend">List of emails to send the document</param>
    /// <param name="pdfPrefix">Prefix for pdf file</param>
    /// <param name="notify">Specify if exceptions notification should be displayed</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this ProductionOrder po, PrintLayoutOpt option, PrintingSetting printingSettings = null, string filePath = null, List<string> listEmailsToSend = null, string pdfPrefix = null, bool notify = true)
    {
      // Example: SerieId 2 and Number 15 give the identifier "OP 2/15".
      return new PrintEmailExport.Settings(po, "tmpProductionOrder", ("OP " + po.SerieId.ToString() + "/" + po.Number.ToString()), pdfPrefix, option, printingSettings, FunctionsMailling.Documents, listEmailsToSend, notify) { FilePath = filePath };
    }

    /// <summary>
    /// Get settings of service order
    /// </summary>
    /// <param name="so">Service order</param>
    /// <param name="option">Print layout option</param>
    /// <param name="printingSettings">Default printing settings</param>
    /// <param name="filePath">Default file path to export the document</param>
    /// <param name="listEmailsToSend">List of emails to send the document</param>
    /// <param name="notify">Specify if exceptions notification should be displayed</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this ServiceOrder so, PrintLayoutOpt option, PrintingSetting printingSettings = null, string filePath = null, List<string> listEmailsToSend = null, bool notify = true)
    {
      string identifier = "SO " + so.SerieId.ToString() + "/" + so.Number.ToString();
      return new PrintEmailExport.Settings(so, "tmpServiceOrders", identifier, null, option, printingSettings, FunctionsMailling.Documents, listEmailsToSend, notify) { FilePath = filePath, Client = new PrintEmailExport.Settings.EmailClient(so.Entity.KeyId, so.Entity.Name, so.Entity.Name, identifier) };
    }

    /// <summary>
    /// Get settings of intervention
    /// </summary>
    /// <param name="intervention">Intervention</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this Intervention intervention)
    {
      // PrintOrEmailOrExport answers null settings with the "object settings is null" error.
      return null;
    }

    /// <summary>
    /// Get settings of voucher
    /// </summary>
    /// <param name="vo">Voucher</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this Voucher vo)
    {
      return null;
    }

    /// <summary>
    /// Get settings of bank receipt
    /// </summary>
    /// <param name="br">Bank receipt</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this BankReceipt br)
    {
      return null;
    }

    /// <summary>
    /// Get settings of report
    /// </summary>
    /// <param name="reportVM">Report vm</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this ReportViewModel reportVM)
    {
      return null;
    }

    /// <summary>
    /// Print or email or export
    /// </summary>
    /// <param name="obj">Object</param>
    /// <param name="settings">Settings</param>
    /// <param name="canNotify">Specify if exceptions notification can be displayed, this is optional</param>
    /// <returns>Response</returns>
    public static FunctionResponse<PrintEmailExport.Result> PrintOrEmailOrExport<T>(this T obj, PrintEmailExport.Settings settings, bool canNotify = true)
    {
      if (settings == null)
      {
        return new FunctionResponse<PrintEmailExport.Result>() { ErrorList = new List<string>() { Language.Translate(41721) } }; // Object settings is null
      }
      else
      {
        // With none of the three options set nothing runs, and the returned response is the
        // initial one: successful with all flags false.
        if (settings.Option.PrintToPrinter || settings.Option.PrintToPdf || settings.Option.SendToMail)
        {
          // Content is filled once here so the checks in Print and EmailOrExportWithResponse find
          // it set.
          if (settings.Option.Layout.Content == null)
          {
            Layout layout = settings.Option.Layout;
            new LayoutPresenter().FillContent(ref layout);
            settings.Option.Layout = layout;
          }
          if (settings.Option.PrintToPrinter)
          {
            Print<T>(obj, settings, canNotify);
          }
          if (settings.Option.PrintToPdf || settings.Option.SendToMail)
          {
            EmailOrExport<T>(obj, settings, canNotify);
          }
        }
      }
      // Each step merges into settings.Response; a background email or export has not merged yet
      // when this returns.
      return settings.Response;
    }

    /// <summary>
    /// Print
    /// </summary>
    /// <param name="obj">Object</param>
    /// <param name="settings">Settings</param>
    /// <param name="canNotify">Specify if exceptions notification can be displayed</param>
    /// <returns>Response</returns>
    private static FunctionResponse<PrintEmailExport.Result> Print<T>(this T obj, PrintEmailExport.Settings settings, bool canNotify)
    {
      if (settings == null)
      {
        return new FunctionResponse<PrintEmailExport.Result>() { ErrorList = new List<string>() { Language.Translate(41721) } }; // Object settings is null
      }
      FunctionResponse<PrintEmailExport.Result> response = new FunctionResponse<PrintEmailExport.Result>(true) { ResponseData = new PrintEmailExport.Result() };
      if (settings.Option.PrintToPrinter)
      {
        if (settings.PrintingSettings != null)
        {
          if (settings.Option.Layout.Content == null)
          {
            Layout layout = settings.Option.Layout;
            new LayoutPresenter().FillContent(ref layout);
            settings.Option.Layout = layout;
          }
          // This sets the mode on the PrintingSetting object the caller passed in.
          settings.PrintingSettings.PrintMode = PrintingMode.Print;
          response.ResponseData.Printed = PrintEngine.Print(obj, settings.Option.Layout, settings.PrintingSettings);
        }
        else
        {
          response.AppendError(Language.Translate(41722)); // Default printing preferences was not set
        }
        // Background runs pass canNotify false, so nothing is shown per item.
        if (canNotify && settings.Notify)
        {
          NotifyResponse(response);
        }
        settings.MergeResponse(response);
        if (response.ResponseData.Printed && settings.AfterPrint != null)
        {
          settings.AfterPrint(null, null);
        }
      }
      return response;
    }

    /// <summary>
    /// Email or export
    /// </summary>
    /// <param name="obj">Printing object</param>
    /// <param name="settings">Settings</param>
    /// <param name="canNotify">Specify if exceptions notification can be displayed</param>
    /// <returns>Response</returns>
    private static FunctionResponse<PrintEmailExport.Result> EmailOrExport<T>(this T obj, PrintEmailExport.Settings settings, bool canNotify)
    {
      if (settings == null)
      {
        return new FunctionResponse<PrintEmailExport.Result>() { ErrorList = new List<string>() { Language.Translate(41721) } }; // Object settings is null
      }
      // The caller gets an empty response at once. It is built without the success flag or the
      // ResponseData that the other paths set, so the outcome is known only later through
      // settings.Response and AfterEmailOrExport.
      if (settings.EmailOrExportInBackground)
      {
        BackgroundWorker bw = new BackgroundWorker();
        bw.DoWork += (a, b) => { EmailOrExportWithResponse<T>(obj, settings, canNotify); };
        bw.RunWorkerAsync();
        return new FunctionResponse<PrintEmailExport.Result>();
      }
      else
      {
        return EmailOrExportWithResponse<T>(obj, settings, canNotify);
      }
    }

    /// <summary>
    /// Print or email or export in background
    /// </summary>
    /// <param name="settings">Settings</param>
    public static void PrintEmailExportInBackgroundProcess<T>(this PrintEmailExport.BackgroundSettings<T> settings)
    {
      // A null settings or list does nothing and shows no message.
      if (settings != null && settings.List != null)
      {
        FunctionResponse response = new FunctionResponse(true);
        BackgroundProcess.BackgroundProcess bgProcess = new BackgroundProcess.BackgroundProcess()
        {
          Name = settings.Title,
          Description = settings.Description,
          MaxProgress = settings.List.Count,
          AllowCancelation = settings.AllowCancelation,
          AllowLog = true
        };
        bgProcess.DoWork += (s, e) =>
        {
          string description = "";
          if (!String.IsNullOrEmpty(settings.TypeDescription))
          {
            description = " " + settings.TypeDescription;
          }
          for (int i = 0; i < settings.List.Count; i++)
          {
            // Cancelation
            if (e.CancellationPending)
            {
              string error1 = Language.Translate(41723); // Cancelled by user operation.
              response.AppendError(error1);
              bgProcess.AddLog(error1);
              return;
            }
            // Set document
            string documentDescription = " (";
            if (!String.IsNullOrEmpty(settings.TypeDescription))
            {
              documentDescription = documentDescription + description + ": ";
            }
            // With TypeDescription "Invoice" and identifier "FT 1/5" this builds " ( Invoice: FT
            // 1/5)"; without a TypeDescription it builds " (FT 1/5)".
            documentDescription = documentDescription + settings.List[i].Item2.Identifier + ")";
            // Set settings
            settings.List[i].Item2.EmailOrExportInBackground = false;
            // Progress is 1-based and reaches MaxProgress, the list count, on the last item.
            bgProcess.UpdateCurrentProcessValue(i + 1);
            bgProcess.ProgressDescription = Language.Translate(41724, (i + 1).ToString(), settings.List.Count.ToString(), documentDescription); // Processing: 
            // Prevents one save dialog per item in an unattended run.
            settings.List[i].Item2.CanAskLocationInExport = false;
            // canNotify false keeps each item from opening its own message; the only message is
            // the one shown when the process completes.
            FunctionResponse<PrintEmailExport.Result> innerResponse = PrintOrEmailOrExport<T>(settings.List[i].Item1, settings.List[i].Item2, false);
            if (innerResponse.Success)
            {
              bgProcess.AddLog(Language.Translate(41725) + settings.List[i].Item2.Identifier); // A success processing was made: 
            }
            else
            {
              bgProcess.AddLog(innerResponse.GetErrorMessage());
              response.Merge(innerResponse);
            }
          }
        };
        bgProcess.RunWorkerCompleted += (s, e) =>
        {
          // Shown however the process ends, including after cancellation or item errors.
          MessageDispatcher.ViewMessage(settings.Title, Language.Translate(41726) + "\n" + settings.Description); // Finished
        };
        BackgroundProcess.BackgroundProcessManager.Register(bgProcess);
        bgProcess.Start(null, true);
      }
    }

    #endregion

    #region " PRIVATE METHODS "
    /// <summary>
    /// Email or export with response
    /// </summary>
    /// <param name="obj">Object</param>
    /// <param name="settings">Settings</param>
    /// <param name="canNotify">Specify if exceptions notification can be displayed</param>
    /// <returns>Response</returns>
    private static FunctionResponse<PrintEmailExport.Result> EmailOrExportWithResponse<T>(this T obj, PrintEmailExport.Settings settings, bool canNotify)
    {
      FunctionResponse<PrintEmailExport.Result> response = new FunctionResponse<PrintEmailExport.Result>(true) { ResponseData = new PrintEmailExport.Result() };
      if (settings.Option.PrintToPdf || settings.Option.SendToMail)
      {
        // An empty FilePath falls back to the default; FilePath then equals DefaultFilePath, which
        // is what CanAskLocationInExport compares.
        if (String.IsNullOrEmpty(settings.FilePath))
        {
          settings.FilePath = settings.DefaultFilePath;
        }
        if (settings.Option.Layout.Content == null)
        {
          Layout layout = settings.Option.Layout;
          new LayoutPresenter().FillContent(ref layout);
          settings.Option.Layout = layout;
        }
        // Validations
        if (String.IsNullOrEmpty(settings.FilePath))
        {
          response.AppendError(Language.Translate(41727)); // Default file path was not set
          return response;
        }
        // Print object
        FunctionResponse innerResponse1 = ExportWithResponse<T>(obj, settings);
        response.Merge(innerResponse1);
        // When no save location will be asked, the file written to FilePath is the final export,
        // so Exported is the export result. Otherwise it is set after the move below.
        if (settings.Option.PrintToPdf && !settings.CanAskLocationInExport)
        {
          response.ResponseData.Exported = innerResponse1.Success;
        }
        // A failed export stops here: no email is sent and AfterEmailOrExport is not raised.
        if (!innerResponse1.Success)
        {
          if (canNotify && settings.Notify)
          {
            NotifyResponse(innerResponse1);
          }
          return response;
        }
        // Email object
        FunctionResponse innerResponse2 = null;
        if (settings.Option.SendToMail)
        {
          innerResponse2 = EmailWithResponse<T>(obj, settings);
          response.ResponseData.EmailSent = innerResponse2.Success;
          response.Merge(innerResponse2);
        }
        // Move object
        if (settings.Option.PrintToPdf && settings.CanAskLocationInExport)
        {
          innerResponse1 = MoveAndCleanWithResponse(settings);
          response.ResponseData.Exported = innerResponse1.Success;
          response.Merge(innerResponse1);
        }
        // Notify
        if (canNotify && settings.Notify)
        {
          if (response.Success)
          {
            string notification = Language.Translate(41728); // The operation was made successfully.
            if (settings.Option.PrintToPdf)
            {
              notification = notification + "\n" + Language.Translate(41729); // - Document was exported.
            }
            if (settings.Option.SendToMail)
            {
              notification = notification + "\n" + Language.Translate(41730); // - Email was sent.
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Success, Language.Translate(41728), notification); // Information
          }
          else
          {
            string notification = string.Empty;
            if (settings.Option.PrintToPdf)
            {
              notification = Language.Translate(41731); // Could not export:
              // innerResponse1 is the move result when a move ran, otherwise the export result,
              // which succeeded if this point is reached.
              if (innerResponse1.Success)
              {
                notification = notification + Language.Translate(41732); // Done.
              }
              else
              {
                notification = notification + "\n" + innerResponse1.GetErrorMessage();
              }
              if (settings.Option.SendToMail)
              {
                notification = notification + "\n";
              }
            }
            if (settings.Option.SendToMail)
            {
              notification = notification + Language.Translate(41733); // Could not send email:
              // innerResponse2 is set here, since SendToMail is true.
              if (innerResponse2.Success)
              {
                notification = notification + Language.Translate(41732); // Done.
              }
              else
              {
                notification = notification + "\n" + innerResponse2.GetErrorMessage();
              }
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41734), notification); // Error
          }
        }
        settings.MergeResponse(response);
        if (settings.AfterEmailOrExport != null)
        {
          settings.AfterEmailOrExport(null, null);
        }
      }
      return response;
    }

    /// <summary>
    /// Export with response
    /// </summary>
    /// <typeparam name="T">Object type</typeparam>
    /// <param name="obj">Object</param>
    /// <param name="settings">Settings</param>
    /// <returns>Response</returns>
    private static FunctionResponse ExportWithResponse<T>(this T obj, PrintEmailExport.Settings settings)
    {
      FunctionResponse response = new FunctionResponse(true);
      // A relative default such as "tmpInvoices" resolves against the current working directory.
      if (!Directory.Exists(settings.FilePath))
      {
        Directory.CreateDirectory(settings.FilePath);
      }
      Layout layout = settings.Option.Layout;
      // TmpfileName combines FilePath with PdfPrefix and the identifier. It turns '/' into '-' and
      // spaces into '_', so the identifier cannot add a folder level. FilePath must already be set
      // here, since Path.Combine throws on null. Example: FilePath "tmpProductionOrder", no prefix
      // and identifier "OP 2/15" give "tmpProductionOrder\OP_2-15".
      string filename = settings.TmpfileName;
      PrintingSetting printingSetting = settings.Option.ToSettings(PrintingMode.Export, filename + ".pdf");
      // Multiple-job layouts write one PDF per checked instance, each holding a single copy of
      // that issue; instances 1 and 2 give "<name>_1.pdf" and "<name>_2.pdf". Otherwise one file
      // "<name>.pdf" is written.
      if (layout.MultipleJobPrinting && printingSetting.ChekedInstancesList != null && printingSetting.ChekedInstancesList.Count > 0)
      {
        settings.FileNames = new string[printingSetting.ChekedInstancesList.Count];
        for (int i = 0; i < printingSetting.ChekedInstancesList.Count; i++)
        {
          printingSetting.LayoutName = filename + "_" + printingSetting.ChekedInstancesList[i].ToString() + ".pdf";
          printingSetting.CopyNumber = 1;
          printingSetting.IssueNumber = printingSetting.ChekedInstancesList[i];
          settings.FileNames[i] = printingSetting.LayoutName;
          // PrintObject, when set, is exported instead of obj; for entity lists it is the
          // printingObj passed to GetSettings.
          if (settings.PrintObject != null)
          {
            if (!PrintEngine.Export(settings.PrintObject, layout, printingSetting))
            {
              response.AppendError(String.Format(Language.Translate(41735), printingSetting.IssueNumber, settings.Identifier)); // Could not export document's pdf: Issue number {0} of {1}
            }
          }
          else
          {
            if (!PrintEngine.Export(obj, layout, printingSetting))
            {
              response.AppendError(String.Format(Language.Translate(41735), printingSetting.IssueNumber, settings.Identifier)); // Could not export document's pdf: Issue number {0} of {1}
            }
          }
        }
      }
      else
      {
        settings.FileNames = new string[] { filename + ".pdf" };
        if (settings.PrintObject != null)
        {
          if (!PrintEngine.Export(settings.PrintObject, layout, printingSetting))
          {
            response.AppendError(String.Format(Language.Translate(41736), settings.Identifier)); // Could not export document's pdf: {0}"
          }
        }
        else
        {
          if (!PrintEngine.Export(obj, layout, printingSetting))
          {
            response.AppendError(String.Format(Language.Translate(41736), settings.Identifier)); // Could not export document's pdf: {0}"
          }
        }
      }
      return response;
    }

    /// <summary>
    /// Send email with response
    /// </summary>
    /// <param name="obj">Object</param>
    /// <param name="settings">Settings</param>
    /// <returns>Response</returns>
    private static FunctionResponse EmailWithResponse<T>(this T obj, PrintEmailExport.Settings settings)
    {
      FunctionResponse response = new FunctionResponse(true);
      // License
      if (SolroMex.IsActiveProtectionExpired)
      {
        response.AppendError(SolroMex.GetActiveProtectionRestrictionMessage(null));
      }
      else if (!settings.HasEmails)
      {
        response.AppendError(settings.Identifier + Language.Translate(41737)); // Could not send e-mail: Recipients are not valid
      }
      else
      {
        try
        {
          // The outer catch covers creating the engine; the inner one covers building and sending
          // the message and names the identifier in the log.
          HtmlMailingEngine htmlMailingEngine = new HtmlMailingEngine(settings.MaillingFunction);
          try
          {
            LayoutPresenter layoutPresenter = new LayoutPresenter();
            EngineLayout messageLayout = null;
            EmailConfigurationUsage configUsage = htmlMailingEngine.GetCurrentConfigUsage(null);
            if (settings.HasHtmlLayout)
            {
              if (settings.Option.HtmlLayout.Content == null)
              {
                Layout layout = settings.Option.HtmlLayout;
                layoutPresenter.FillContent(ref layout);
              }
              var processedData = Engine.Process(obj, settings.Option.HtmlLayout);
              // The processed data is keyed by the object itself.
              if (processedData != null && processedData.Count > 0)
              {
                messageLayout = processedData[obj];
              }
            }
            else
            {
              // Placeholders are replaced on the result of Clone, not on configUsage.Layout
              // itself.
              messageLayout = configUsage.Layout.Clone();
              // Without a Client, as for production orders and entity lists, the placeholders are
              // left as written.
              if (settings.Client != null)
              {
                if (messageLayout.Subject != null)
                {
                  // String.Replace treats a null replacement as empty, so a null name removes the
                  // placeholder. The two name tokens differ, so neither replacement touches the
                  // other.
                  messageLayout.Subject = messageLayout.Subject.Replace("[CUSTOMER_NAME]", settings.Client.Customer_Name);
                  messageLayout.Subject = messageLayout.Subject.Replace("[CUSTOMERNAME]", settings.Client.CustomerName);
                  messageLayout.Subject = messageLayout.Subject.Replace("[DOCUMENT_DESCRIPTION]", settings.Client.Document_Description);
                }
                if (messageLayout.Content != null)
                {
                  messageLayout.Content = messageLayout.Content.Replace("[CUSTOMER_NAME]", settings.Client.Customer_Name);
                  messageLayout.Content = messageLayout.Content.Replace("[CUSTOMERNAME]", settings.Client.CustomerName);
                  messageLayout.Content = messageLayout.Content.Replace("[DOCUMENT_DESCRIPTION]", settings.Client.Document_Description);
                }
              }
            }
            // Kept for the communication log written after the email is sent.
            settings.Subject = messageLayout.Subject;
            if (configUsage.Recipients != null)
            {
              foreach (string email in configUsage.Recipients)
              {
                if (!String.IsNullOrEmpty(email))
                {
                  // One entry may hold several addresses separated by ';'; empty pieces are
                  // dropped. They go into settings.Recipients, which Send receives as its last
                  // argument.
                  settings.Recipients.AddRange(email.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
                }
              }
            }
            int counter = 0;
            bool sentEmail = false;
            // Up to three attempts in total, stopping at the first that succeeds.
            while (!sentEmail && counter < 3)
            {
              sentEmail = htmlMailingEngine.Send(
                messageLayout, settings.ListEmailsToSend.ToArray(), settings.FileNames, settings.Recipients.ToArray());
              counter++;
            }
            if (!sentEmail)
            {
              string error = Language.Translate(41738) + "\n" + String.Join("\n", htmlMailingEngine.GetLog()); // Could not send email:
              Log.Write(error);
              response.AppendError(error);
            }
          }
          catch (Exception ex)
          {
            string error2 = Language.Translate(41739) + settings.Identifier + "\n" + ex.Message; // ({settings.Identifier}) Could not send document by email due to
            Log.Write(error2);
            response.AppendError(error2);
          }
        }
        catch (Exception ex2)
        {
          string error3 = string.Format(Language.Translate(41740), settings.Identifier); // Could not send document by email ({0})
          response.AppendError(error3);
          Log.Write(error3 + "\n" + ex2.Message);
        }
      }
      return response;
    }

    /// <summary>
    /// Move file and clean
    /// </summary>
    /// <param name="settings">Settings</param>
    /// <returns>Response</returns>
    private static FunctionResponse MoveAndCleanWithResponse(PrintEmailExport.Settings settings)
    {
      FunctionResponse response = new FunctionResponse(true);
      try
      {
        for (int i = 0; i < settings.FileNames.Length; i++)
        {
          // One save dialog per file. Cancelling it skips the copy without adding an error.
          FileChooserEventArgs eventArgs = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
          eventArgs.Filter = string.Format("{0} (.pdf)|*.pdf|All Files (*.*)|*.*", Language.Translate(31817));
          eventArgs.Filename = Path.GetFileName(settings.FileNames[i]);
          eventArgs.Title = Language.Translate(31818);
          MainWindowViewModel.ShowFileChooserDialog(null, eventArgs);
          if (eventArgs.Handled)
          {
            try
            {
              // Overwrites an existing file at the chosen place.
              File.Copy(settings.FileNames[i], eventArgs.Filename, true);
            }
            catch (Exception ex)
            {
              string error = string.Format(Language.Translate(41741), settings.Identifier); // Could not export document ({0})
              response.AppendError(error);
              Log.Write(error + "\n" + ex.Message);
            }
          }
          // The temporary file is removed unless KeepPdf is set, whether or not the user copied
          // it; a failed delete is ignored.
          if (!settings.KeepPdf)
          {
            try
            {
              File.Delete(settings.FileNames[i]);
            }
            catch
            {
              // not necessary
            }
          }
        }
      }
      catch (Exception ex)
      {
        string error = string.Format(Language.Translate(41742), settings.Identifier); // Could not export document ({0})
        response.AppendError(error);
        Log.Write(error + "\n" + ex.Message);
      }
      return response;
    }

    /// <summary>
    /// Notify response
    /// </summary>
    private static void NotifyResponse(this FunctionResponse response)
    {
      // Only failures are shown; a successful response shows nothing.
      if (!response.Success)
      {
        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41734), response.GetErrorMessage()); // Error
      }
    }

    #endregion

    #region " INNER CLASSES "
    /// <summary>
    /// Background settings
    /// </summary>
    public class BackgroundSettings<T>
    {
      #region " CONSTRUCTORS "

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="list">The list of tem 1 contains the object and item 2 their settings</param>
      /// <param name="title">Title</param>
      /// <param name="description">Description</param>
      public BackgroundSettings(List<Tuple<T, Settings>> list, string title, string description)
      {
        // A null title or description becomes an empty string and a null list an empty list, so
        // the background process can read them without null checks.
        this.Title = String.IsNullOrEmpty(title) ? "" : title;
        this.Description = String.IsNullOrEmpty(description) ? "" : description;
        this.List = list == null ? new List<Tuple<T, Settings>>() : list;
        this.AllowCancelation = true;
      }

      #endregion

      #region " PROPERTIES "
      /// <summary>
      /// Gets the title
      /// </summary>
      public string Title { get; private set; }
      /// <summary>
      /// Get the description
      /// </summary>
      public string Description { get; private set; }
      /// <summary>
      /// The list of objects and their settings (Item 1 = Object, Item 2 = Object's Settings)
      /// </summary>
      public List<Tuple<T, Settings>> List { get; private set; }
      /// <summary>
      /// The type description (this is used to display the generic object type on the background process log because settings may not specify an identifier) for displaying it in the progress description a log
      /// </summary>
      public string TypeDescription { get; set; }
      /// <summary>
      /// Allow cancelation
      /// </summary>
      public bool AllowCancelation { get; set; }
      #endregion
    }

    /// <summary>
    /// Settings for print, email and export
    /// </summary>
    public class Settings
    {
      #region " PUBLIC EVENTS "

      /// <summary>
      /// Event after print document
      /// </summary>
      public EventHandler AfterPrint;

      /// <summary>
      /// Event after email or export
      /// </summary>
      public EventHandler AfterEmailOrExport;

      #endregion

      #region " CONSTRUCTORS "

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="printObject">Object to print</param>
      /// <param name="defaultFilePath">Default file's path</param>
      /// <param name="identifier">Object identifier</param>
      /// <param name="pdfPrefix">Prefix for pdf file</param>
      /// <param name="option">Print layout option</param>
      /// <param name="printingSettings">Printing settings</param>
      /// <param name="maillingFunction">Email maillingFunction</param>
      /// <param name="listEmailsToSend">List of emails of the client</param>
      /// <param name="notify">Specify if exceptions notification should be displayed</param>
      public Settings(
        object printObject, string defaultFilePath, string identifier, string pdfPrefix, PrintLayoutOpt option, PrintingSetting printingSettings,
        FunctionsMailling maillingFunction, List<string> listEmailsToSend, bool notify)
      {
        this.PrintObject = printObject;
        this.DefaultFilePath = defaultFilePath;
        this.Identifier = identifier;
        this.PdfPrefix = pdfPrefix;
        this.Option = option;
        this.PrintingSettings = printingSettings;
        this.MaillingFunction = maillingFunction;
        this.ListEmailsToSend = listEmailsToSend;
        // Recipients starts empty; EmailWithResponse adds the configured extra addresses to it.
        this.Recipients = new List<string>();
        this.Notify = notify;
        // Identifier and ListEmailsToSend are never null after construction; TmpfileName and the
        // communication log's address join rely on that.
        if (this.Identifier == null)
        {
          this.Identifier = string.Empty;
        }
        if (this.ListEmailsToSend == null)
        {
          this.ListEmailsToSend = new List<string>();
        }
        this.Response = new FunctionResponse<PrintEmailExport.Result>(true) { ResponseData = new PrintEmailExport.Result() };
      }

      #endregion

      #region " PUBLIC PROPERTIES "

      /// <summary>
      /// Gets the object to print
      /// </summary>
      public object PrintObject { get; set; }
      /// <summary>
      /// Gets the default file path where the print file should be saved
      /// </summary>
      public string DefaultFilePath { get; private set; }
      /// <summary>
      /// Gets or sets the file path where the print file should be saved
      /// </summary>
      public string FilePath { get; set; }
      /// <summary>
      /// Gets or sets the prefix of the name of pdf report
      /// </summary>
      public string PdfPrefix { get; set; }
      /// <summary>
      /// Gets the entity's identifier
      /// </summary>
      public string Identifier { get; private set; }
      /// <summary>
      /// Gets the name of temporal file
      /// </summary>
      public string TmpfileName { get { return Path.Combine(FilePath, PdfPrefix + Identifier.Replace('/', '-').Replace(' ', '_')); } }
      /// <summary>
      /// Gets or sets the names of generate files
      /// </summary>
      public string[] FileNames { get; set; }
      /// <summary>
      /// Gets or sets the value that indicates if pdf should be keep after send it by email
      /// </summary>
      public bool KeepPdf { get; set; }
      /// <summary>
      /// Gets the print layout option
      /// </summary>
      public PrintLayoutOpt Option { get; private set; }
      /// <summary>
      /// Gets the printing settings for generate it
      /// </summary>
      public PrintingSetting PrintingSettings { get; private set; }
      /// <summary>
      /// Gets the value that indicates if the printing settings contains a html layout
      /// </summary>
      public bool HasHtmlLayout
      {
        // A HtmlLayout with an empty Guid counts as none, and the message then comes from the
        // configured email template.
        get { return this.Option.HtmlLayout != null && this.Option.HtmlLayout.Guid != Guid.Empty; }
      }
      /// <summary>
      /// Gets the email maillingFunction
      /// </summary>
      public FunctionsMailling MaillingFunction { get; private set; }
      /// <summary>
      /// Gets the list of emails to send the document
      /// </summary>
      public List<string> ListEmailsToSend { get; private set; }
      /// <summary>
      /// Gets the value that indicates if there are emails to send the document
      /// </summary>
      public bool HasEmails { get { return this.ListEmailsToSend != null && this.ListEmailsToSend.Count > 0; } }
      /// <summary>
      /// Gets or sets the client
      /// </summary>
      public EmailClient Client { get; set; }
      /// <summary>
      /// Gets or seths the email subject
      /// </summary>
      public string Subject { get; set; }
      /// <summary>
      /// Gets or sets the secondary emails
      /// </summary>
      public List<string> Recipients { get; set; }
      /// <summary>
      /// Gets the value that indicates that exceptions notification should be displayed
      /// </summary>
      public bool Notify { get; private set; }
      /// <summary>
      /// Gets or sets the indicates that will email or export document in background
      /// </summary>
      public bool EmailOrExportInBackground { get; set; }
      /// <summary>
      /// Gets or sets the indicates that can ask location in export
      /// </summary>
      private bool _canAskLocationInExport = true;
      /// <summary>
      /// True only when the work is not running in background, no explicit path was given (FilePath
      /// still equals the default that EmailOrExportWithResponse copies in when it was empty) and
      /// the flag was not cleared. Only then does the PDF go to a temporary folder first and the
      /// user pick its final place.
      /// </summary>
      public bool CanAskLocationInExport { get { return !this.EmailOrExportInBackground && this.FilePath == this.DefaultFilePath && _canAskLocationInExport; } set { _canAskLocationInExport = value; } }
      /// <summary>
      /// Gets the response
      /// </summary>
      public FunctionResponse<PrintEmailExport.Result> Response { get; private set; }

      #endregion

      #region " PUBLIC METHODS "

      /// <summary>
      /// Merge response
      /// </summary>
      /// <param name="response">Response to merge</param>
      public void MergeResponse(FunctionResponse<PrintEmailExport.Result> response)
      {
        // Flags only ever go from false to true, so a later step cannot clear an earlier success.
        // For example, a print that set Printed followed by a failed export leaves Printed true
        // and Exported false.
        this.Response.Merge(response);
        if (!this.Response.ResponseData.Printed)
        {
          this.Response.ResponseData.Printed = response.ResponseData.Printed;
        }
        if (!this.Response.ResponseData.Exported)
        {
          this.Response.ResponseData.Exported = response.ResponseData.Exported;
        }
        if (!this.Response.ResponseData.EmailSent)
        {
          this.Response.ResponseData.EmailSent = response.ResponseData.EmailSent;
        }
      }

      #endregion

      #region " INNER CLASSES "

      /// <summary>
      /// Email client
      /// </summary>
      public class EmailClient
      {
        #region " CONSTRUCTORS "

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyId">Key identifier</param>
        /// <param name="customerName">Customer name</param>
        public EmailClient(string keyId, string customer_Name, string customerName, string document_Description)
        {
          this.KeyId = keyId;
          this.Customer_Name = customer_Name;
          this.CustomerName = customerName;
          this.Document_Description = document_Description;
        }

        #endregion

        #region " PROPERTIES "
        /// <summary>
        /// Gets the key identifier
        /// </summary>
        public string KeyId { get; private set; }
        /// <summary>
        /// Gets the [CUSTOMER_NAME] for email templates
        /// </summary>
        public string Customer_Name { get; private set; }
        /// <summary>
        /// Gets the [CUSTOMERNAME] for email templates
        /// </summary>
        public string CustomerName { get; private set; }
        /// <summary>
        /// Gets the [DOCUMENT_DESCRIPTION] for email templates
        /// </summary>
        public string Document_Description { get; private set; }
        #endregion
      }

      #endregion
    }

    /// <summary>
    /// Print, email and export result
    /// </summary>
    public class Result
    {
      #region " PROPERTIES "
      /// <summary>
      /// Gets or sets the value that indicates if the document was printed
      /// </summary>
      public bool Printed { get; set; }
      /// <summary>
      /// Gets or sets the value that indicates if the document was exported
      /// </summary>
      public bool Exported { get; set; }
      /// <summary>
      /// Gets or sets the value that indicates if the document was sent by email
      /// </summary>
      public bool EmailSent { get; set; }
      #endregion
    }

    #endregion
  }
  #endregion

}
