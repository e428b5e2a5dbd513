using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.SMS;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Manager
{
    /// <summary>The choices of the mailing dialog the window shows (MailingManager.OnMailingView); Handled when confirmed.</summary>
    public class MailingViewEventArgs : EventArgs
    {
        public Type EntityType { get; set; }
        public List<Layout> Layouts { get; set; }
        public List<Column> SelectedColumns { get; set; }
        public LayoutTypes LayoutType { get; set; }
        public int ListCount { get; set; }
        public bool IgnoreRepeated { get; set; }
        public Layout SelectedLayout { get; set; }
        public List<Layout> AttachmentLayouts { get; set; }
        public int DelayTime { get; set; }
        public DateTime StartDate { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Mailings to the rows of a list: an e-mail (the chosen layout filled with each row, the chosen
    /// layouts of the row as PDF attachments) or a text message to the addresses or numbers of the
    /// columns chosen, from the start date on, with the chosen seconds between messages; an address
    /// met again is skipped when the dialog says so. The mailing plug-ins may change each e-mail.
    /// </summary>
    public static class MailingManager
    {
        public static event EventHandler<MailingViewEventArgs> OnMailingView;

        /// <summary>The mailing plug-ins the program found (IMailingExtensions).</summary>
        public static List<IMailingExtensions> Extensions { get; set; } = new List<IMailingExtensions>();

        /// <summary>
        /// The list's mailing group: e-mail when a column holds e-mails, SMS when one holds phone
        /// numbers; getData gives the rows to send to (null: nothing is sent).
        /// </summary>
        public static MenuGroup GetMenuGroup(string viewId, IEnumerable<Column> columns, Type entityType, bool ignoreRepeated, List<Layout> layouts, Func<IEnumerable> getData, Func<CommandParameter, bool> canExecute)
        {
            var group = new MenuGroup("MailingGroup", Language.Translate(32699));
            var all = columns.ToList();
            if (all.Any(x => x.IsEmail))
                group.Items.Add(Button(viewId, "MailingEmail", "E-mail", "mail.png", LayoutTypes.Html, all.Where(x => x.IsEmail), entityType, ignoreRepeated, layouts, getData, canExecute));
            if (all.Any(x => x.IsPhoneNumber))
                group.Items.Add(Button(viewId, "MailingSms", "SMS", "phone_send.png", LayoutTypes.SMS, all.Where(x => x.IsPhoneNumber), entityType, ignoreRepeated, layouts, getData, canExecute));
            return group;
        }

        private static MenuButton Button(string viewId, string key, string caption, string icon, LayoutTypes layoutType, IEnumerable<Column> columns, Type entityType, bool ignoreRepeated,
            List<Layout> layouts, Func<IEnumerable> getData, Func<CommandParameter, bool> canExecute)
        {
            var parameter = new CommandParameter(key) { CommandId = key };
            CommandBroker.RegisterViewCommand(viewId, new DelegateCommand<CommandParameter>(key, p =>
            {
                IEnumerable data = getData();
                if (data == null)
                    return;
                List<object> rows = data.Cast<object>().ToList();
                var args = new MailingViewEventArgs
                {
                    EntityType = entityType ?? rows.Select(x => x.GetType()).FirstOrDefault(),
                    Layouts = layouts ?? new List<Layout>(),
                    SelectedColumns = columns.ToList(),
                    LayoutType = layoutType,
                    ListCount = rows.Count,
                    IgnoreRepeated = ignoreRepeated
                };
                OnMailingView?.Invoke(null, args);
                if (args.Handled && args.SelectedLayout != null)
                    Task.Run(() => Send(args, rows));
            }, canExecute));
            return new MenuButton(key, caption, key, parameter) { SmallIcon = Resources.ResourceManager.GetImage("16x16/" + icon), Icon = Resources.ResourceManager.GetImage("32x32/" + icon) };
        }

        /// <summary>Sends the mailing; the number of messages sent.</summary>
        public static int Send(MailingViewEventArgs args, List<object> rows)
        {
            TimeSpan wait = args.StartDate - DateTime.Now;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            var mailing = args.LayoutType == LayoutTypes.SMS ? null : new HtmlMailingEngine(FunctionsMailling.Mailing);
            var sms = args.LayoutType == LayoutTypes.SMS ? new SmsManager() : null;
            var done = new HashSet<string>();
            int sent = 0;
            foreach (object row in rows)
            {
                string[] to = args.SelectedColumns.Select(x => Convert.ToString(x.GetColumnValue(row))).Where(x => !string.IsNullOrWhiteSpace(x) && !(args.IgnoreRepeated && done.Contains(x))).Distinct().ToArray();
                if (to.Length == 0)
                    continue;
                EngineLayout layout = Engine.Process(row, args.SelectedLayout).Values.FirstOrDefault();
                if (layout == null)
                    continue;
                bool ok;
                if (sms != null)
                {
                    SmsSendResponse response = sms.SendSms(new QuameVel { MessageText = layout.Content, PhoneNumbers = to.ToList() });
                    ok = response != null && response.Success;
                }
                else
                {
                    string[] files = (args.AttachmentLayouts ?? new List<Layout>()).Select(x => Attachment(row, x)).ToArray();
                    string[] cc = new string[0], bcc = new string[0];
                    foreach (IMailingExtensions extension in Extensions)
                        extension.BeforeSendEmail(args.EntityType, row, ref layout, ref to, ref files, ref cc, ref bcc);
                    ok = mailing.Send(layout, to, files, cc, bcc);
                }
                if (ok)
                {
                    sent++;
                    done.UnionWith(to);
                }
                if (args.DelayTime > 0)
                    Thread.Sleep(args.DelayTime * 1000);
            }
            return sent;
        }

        /// <summary>The row printed to a PDF with the layout, in the temporary folder.</summary>
        private static string Attachment(object row, Layout layout)
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + layout.Name + ".pdf");
            RalnoRa.GC.Printing.PrintEngine.Export<IEnumerable>(new List<object> { row }, layout, new PrintingSetting { PrintMode = PrintingMode.Export, LayoutName = file });
            return file;
        }
    }
}
