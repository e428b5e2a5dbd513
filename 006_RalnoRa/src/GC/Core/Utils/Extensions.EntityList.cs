using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using SystemIO = System.IO;
using SystemComponentModel = System.ComponentModel;
using SystemReflection = System.Reflection;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>E-mailing and exporting an entity list (waits with EntityListViewModel).</summary>
    public static partial class Extensions
    {
        /// <summary>
        /// Exports the visible rows of an entity list to a PDF named after the layout and e-mails
        /// it with the Lists mail function.
        /// </summary>
        public static void EmailOrExportList(this EntityListViewModel viewModel, PrintLayoutOpt option, List<string> listEmailsToSend)
        {
            String defaultFilePath = "tmpEntityLists";
            String _send_message_error = Language.Translate(30394);

            HtmlMailingEngine htmlEngine = null;
            if (option.SendToMail)
            {
                htmlEngine = new HtmlMailingEngine(FunctionsMailling.Mailing);
                if (!htmlEngine.IsEmailConfigured())
                {
                    MessageDispatcher.Show(Language.Translate(36265), Language.Translate(36266), MessageButton.OK, MessageImage.Error, MessageResult.OK);

                    if (!option.PrintToPdf) return;
                }
            }

            if (!SystemIO.Directory.Exists(defaultFilePath))
                SystemIO.Directory.CreateDirectory(defaultFilePath);
            // The layout name is used unchanged as the file name. The ReportViewModel overload
            // strips invalid characters first.
            String fileName = SystemIO.Path.Combine(defaultFilePath, option.Layout.Name + ".pdf");

            try
            {
                if (option.Layout != null)
                {
                    Layout layout = option.Layout;
                    PrintingSetting settings = option.ToSettings(PrintingMode.Export, fileName);
                    // LabelOffset is not part of ToSettings, so it is copied separately.
                    settings.LabelOffset = option.LabelOffset;

                    // Only the rows currently visible in the view model are exported.
                    PrintEngine.Export<System.Collections.IEnumerable>(viewModel.VisibleData, layout, settings);
                }

                bool localWasSent = false;
                int localTries = 0;
                String localDocId = Language.Translate(30395);

                // Only an empty list skips the e-mail step.
                if ((listEmailsToSend != null && listEmailsToSend.Count > 0) || listEmailsToSend == null)
                {
                    if (option.SendToMail)
                    {
                        if (!SolroMex.IsActiveProtectionExpired)
                        {
                            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                            worker.WorkerSupportsCancellation = true;

                            worker.DoWork += (object a, SystemComponentModel.DoWorkEventArgs b) =>
                            {
                                try
                                {
                                    LayoutPresenter localPresenter = new LayoutPresenter();

                                    int tries = 1;
                                    bool wasSent = false;
                                    while ((!wasSent) && (tries < 3))
                                    {
                                        EngineLayout layoutCustom = null;

                                        EmailConfigurationUsage config = htmlEngine.GetCurrentConfigUsage();
                                        if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
                                        {
                                            if (option.HtmlLayout.Content == null)
                                            {
                                                Layout layoutAux = option.HtmlLayout;
                                                localPresenter.FillContent(ref layoutAux);
                                            }
                                            var layouts = Engine.Process<EntityListViewModel>(viewModel, option.HtmlLayout);
                                            if (layouts != null && layouts.Count > 0)
                                                layoutCustom = layouts[viewModel];
                                        }
                                        else
                                        {
                                            layoutCustom = config.Layout.Clone();
                                        }

                                        var to_bcc = new List<string>();
                                        if (config.Recipients != null)
                                        {
                                            foreach (var item in config.Recipients)
                                            {
                                                if (!string.IsNullOrEmpty(item))
                                                    to_bcc.AddRange(item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                            }
                                        }

                                        if (option.Layout != null)
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new string[] { fileName }, to_bcc.ToArray());
                                        }
                                        else
                                        {
                                            wasSent = htmlEngine.Send(layoutCustom, listEmailsToSend.ToArray(), new string[0], to_bcc.ToArray());
                                        }

                                        tries += 1;
                                    }

                                    localWasSent = wasSent;
                                    localTries = tries;
                                }
                                catch (Exception ex)
                                {
                                    worker.CancelAsync();
                                    MessageDispatcher.Show(Language.Translate(30397) + ": " + ex, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                            };

                            worker.RunWorkerAsync();
                            worker.RunWorkerCompleted += (object a, SystemComponentModel.RunWorkerCompletedEventArgs b) =>
                            {
                                if (localTries == 3 && !localWasSent)
                                {
                                    // localDocId is never reassigned in this overload, so the
                                    // message always carries the default text.
                                    MessageDispatcher.Show(Language.Translate(36267, localDocId), Language.Translate(36268), MessageButton.OK, MessageImage.Error, MessageResult.OK);
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(36269), Language.Translate(36270));
                                }
                            };
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38339), SolroMex.GetActiveProtectionRestrictionMessage(null));
                        }
                    }
                    if (option.PrintToPdf)
                    {
                        FileChooserEventArgs e = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        e.Filter = String.Format("{0} (.pdf)|" + "*.pdf|" + "All Files (*.*)|" + "*.*", Language.Translate(31817));
                        e.Filename = SystemIO.Path.GetFileName(fileName);
                        e.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(null, e);
                        if (e.Handled)
                        {
                            //tenta sobrepor ficheiro caso exista 
                            try
                            {
                                SystemIO.File.Copy(fileName, e.Filename, true);
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36271), Language.Translate(36272) + ex.Message);
                            }
                        }

                        try
                        {
                            SystemIO.File.Delete(fileName);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(_send_message_error + ": " + ex.Message, _send_message_error, MessageButton.OK, MessageImage.Error, MessageResult.OK);
            }
        }
    }
}
