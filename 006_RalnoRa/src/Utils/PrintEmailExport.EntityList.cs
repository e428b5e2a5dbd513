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
  public static partial class PrintEmailExport
  {
    /// <summary>
    /// Get settings of entity list
    /// </summary>
    /// <param name="entityListVM">Entity list vm</param>
    /// <param name="printingObj">Printing object</param>
    /// <param name="option">Print layout option</param>
    /// <param name="printingSettings">Default printing settings</param>
    /// <param name="listEmailsToSend">List of emails to send the document</param>
    /// <returns>Settings of print, email and export</returns>
    public static PrintEmailExport.Settings GetSettings(this EntityListViewModel entityListVM, object printingObj, PrintLayoutOpt option, PrintingSetting printingSettings, List<string> listEmailsToSend)
    {
      // The layout name serves as identifier, so it also names the PDF file.
      return new PrintEmailExport.Settings(printingObj, "tmpEntityLists", option.Layout.Name,
        null, option, printingSettings, FunctionsMailling.Mailing, listEmailsToSend, true);
    }

  }
}
