/*
 * Emails a customer's statement PDFs, or opens them locally when the account has no contact email,
 * and shows a modal spinner window while the work runs. SendEmailWorker gets its account and
 * mailing engine in an object array. It waits for the files named by extractFileName and
 * liquidationWarningFileName, sends or opens them, then deletes them on the GTK main loop.
 * ShowSpinWindow builds the window into the shared spinWin field, and HideSpinWindow tears that
 * same window down.
 */
using Gdk;
using Gtk;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Widgets;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Utils = RalnoRa.Utils.Utils;
using Window = Gtk.Window;
using Newtonsoft.Json;

namespace XRest
{
    public partial class CustomerUI : Window
    {
        /// <summary>
        /// Expects obj to be an object[] with the account Entity at index 0 and the
        /// HtmlMailingEngine at index 1. A wrong type in either slot counts as absent and ends in a
        /// translated warning.
        /// </summary>
        void SendEmailWorker(object obj)
        {
            object[] vars = obj as object[];

            if (vars == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(47179));
                return;
            }

            Entity account = vars[0] as Entity;
            if (account == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(47182));
                return;
            }

            HtmlMailingEngine engine = vars[1] as HtmlMailingEngine;
            if (engine == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(47179));
                return;
            }

            // Without a current configuration usage no message can be built, so the worker stops
            // here.
            EmailConfigurationUsage emailUsage = engine.GetCurrentConfigUsage(null);
            if (emailUsage == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(47181));
                return;
            }

            try
            {
                //Apguardamos hasta xxxx segundos de ser el archivo enviado ya que existen casos que el archivo no esta disponible para envio via correo
                int tryCounter = 0;
                // Polls every 500 ms until the statement PDF reports ready and the liquidation
                // warning PDF exists, for at most emailMaxTries rounds. With emailMaxTries at 10,
                // that is about five seconds.
                while ((!Utils.IsFileReady(extractFileName + ".pdf") || !File.Exists(liquidationWarningFileName + ".pdf")) && tryCounter < emailMaxTries)
                {
                    Thread.Sleep(500);

                    tryCounter++;
                }

                // Reaching the cap counts as a timeout, and this return skips the file deletion at
                // the end.
                if (tryCounter == emailMaxTries)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(42072));
                    return;
                }

                if (!String.IsNullOrEmpty(account.ContactEmail))
                {
                    MessageEntity message = new MessageEntity(emailUsage, RecipientType.Primary);
                    // Subject and body templates are filled with the global user variables before
                    // the recipient and attachments are added.
                    message.Layout.Subject = engine.DecorateMessage(message.Layout.Subject, GlobalVars.GlobalDicUserVars);
                    message.Layout.Content = engine.DecorateMessage(message.Layout.Content, GlobalVars.GlobalDicUserVars);

                    message.AddRecipient(account.ContactEmail, RecipientType.Primary);

                    // Each attachment is checked again, so a file that has gone is left out rather
                    // than failing the send.
                    if (File.Exists(extractFileName + ".pdf"))
                    {
                        message.AddFileAttachment(extractFileName + ".pdf");
                    }

                    if (File.Exists(liquidationWarningFileName + ".pdf"))
                    {
                        message.AddFileAttachment(liquidationWarningFileName + ".pdf");
                    }

                    if (engine.Send(message))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Ok, Language.Translate(43609), Language.Translate(47177));
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43610), Language.Translate(47178));
                    }
                }
                else
                {
                    // With no contact email, the PDFs are opened with the system's default handler
                    // instead, queued on the GTK main loop.
                    Application.Invoke(delegate
                    {
                        //Mostramos el extracto
                        if (File.Exists(extractFileName + ".pdf"))
                        {
                            Process.Start(extractFileName + ".pdf");
                        }

                        if (File.Exists(liquidationWarningFileName + ".pdf"))
                        {
                            Process.Start(liquidationWarningFileName + ".pdf");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and printed to the console but not shown to the user, and the
                // cleanup below still runs.
                Log.Write(ex);
                Console.WriteLine(ex.Message);
            }

            // Deletion is queued on the main loop after any open requests queued above.
            Application.Invoke(delegate
            {
                File.Delete(extractFileName);
                File.Delete(liquidationWarningFileName);
            });
        }

        void HideSpinWindow()
        {
            // Destruction is queued on the main loop, and spinWin still holds its reference
            // afterwards.
            if (spinWin != null)
            {
                Application.Invoke(delegate
                {
                    spinWin.Destroy();
                    spinWin.Dispose();
                });
            }
        }

        void ShowSpinWindow(string labelText)
        {
            // Builds a borderless, modal, always-centred 300x200 dialog over this window. The
            // spinner fills the top 100 pixels and the label fills the bottom 100.
            spinWin = new Window(Gtk.WindowType.Toplevel);
            spinWin.SetSizeRequest(300, 200);
            spinWin.Decorated = false;
            spinWin.TransientFor = this;
            spinWin.TypeHint = WindowTypeHint.Dialog;
            spinWin.WindowPosition = WindowPosition.CenterAlways;
            spinWin.Modal = true;


            //Textura
            Fixed body = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(body, 300, 200);
            spinWin.Add(body);

            Gtk.Image spin = new Gtk.Image();
            spin.SetSizeRequest(300, 100);
            body.Put(spin, 0, 0);

            spin.PixbufAnimation = new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif");

            spinWinLabel = new Label(labelText);

            spinWinLabel.Justify = Justification.Center;
            SkinUtilsUI.Font.SetLabelFont(spinWinLabel);

            spinWinLabel.SetSizeRequest(300, 100);
            body.Put(spinWinLabel, 0, 100);

            spinWin.ShowAll();
        }
    }
}
